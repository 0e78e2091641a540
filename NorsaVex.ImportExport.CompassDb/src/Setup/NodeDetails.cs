using System;
using NorsaVex.Compass;
using BKCompass = NorsaVex.Compass;
using System.Reflection;
using System.Data;
using NorsaVex.ImportExport.CompassDb.Setup;
using System.Diagnostics;

namespace NorsaVex.ImportExport.CompassDb.Setup
{
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.6.1064.2")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.SoapType(Namespace = "http://norsavex.com/compass")]
    public class NodeDetails
    {
        private readonly PlantTreeNode node;
        private readonly NodeDetails detail;
        private readonly int setupno;
        private readonly string measurementname;

        public NodeDetails()
        {
        }

        public NodeDetails(PlantTreeNode node, NodeDetails detail)
        {
            this.detail = detail;
            Type type = this.detail.GetType();
            PropertyInfo[] propInfo = type.GetProperties();
            foreach (PropertyInfo info in propInfo)
            {
                if (info.CanWrite)
                    info.SetValue(this, info.GetValue(this.detail, null), null);
            }

            this.node = node;
            if (node.kind == NodeType.Machine)
                node.measNode = new MeasurementNode() { continuous = false, measName = MeasName.XPMS, monExt = MonExt.AllMonExt, nodeLine = NodeLine.XPCMM, physPar = "" };

            string[] nodesplit = MeasNodeKey.Split('/');
            string setup = this.node.measNode != null ? nodesplit[4] : "-1";
            this.setupno = int.Parse(setup);

            string name = this.node.measNode != null ? TextRepository.Instance.GetText(@"MeasName." + this.node.measNode.measName + ".Text") : string.Empty;
            if (!this.Continuous) name = name.ToLower();
            this.measurementname = name;
        }

        public bool Continuous
        {
            get
            {
                return node.measNode != null ? node.measNode.continuous : false;
            }
        }

        public string NodeName
        {
            get
            {
                return node.nodeName;
            }
        }

        public string NodeNameEx
        {
            get
            {
                string setup = node.kind == NodeType.Machine ? " (Machine State)" : " (" + this.SetupIndex + " " + this.MeasurementName + ")";
                return node.nodeName + setup;
            }
        }

        public string MeasNodeKey
        {
            get
            {
                string[] nodesplit = node.nodeKey.Split('/');
                string newnodekey = string.Format("{0}/{1}/{2}/6/0", nodesplit[0], nodesplit[1], nodesplit[2]);
                return node.kind == NodeType.Machine ? newnodekey : node.nodeKey;
            }
        }

        public int SetupIndex
        {
            get
            {
                return this.setupno;
            }
        }

        public string MeasurementName
        {
            get
            {
                return this.measurementname;
            }
        }

        public MeasName MeasEnum
        {
            get
            {
                return this.detail.measName;
            }
        }

        private NodeLine nodeLineField;

        private Transducer transducerField;

        private MeasName measNameField;

        private Integration integrationField;

        private Detector detectorField;

        private AmplitudeScale scaleField;

        private Weighting weightingField;

        private string compPhysParamField;

        private string userPhysParamField;

        private string userPhysParam0Field;

        private string userPhysParam1Field;

        private string userPhysParam2Field;

        private string compUnitField;

        private string userUnitField;

        private string userUnit0Field;

        private string userUnit1Field;

        private string userUnit2Field;

        private string formulaDescriptionField;

        private bool onActiveField;

        private string activeTextField;

        private string passiveTextField;

        private string delayedTextField;

        private string slashSrefKeyField;

        private float slashSrefMinField;

        private float slashSrefMaxField;

        private int spectrumLinesField;

        private bool spectrumTrackingField;

        private MeasName slashSrefMeasField;

        private string slashSmonKeyField;

        private MeasName slashSmonMeasField;

        public NodeLine nodeLine
        {
            get
            {
                return this.nodeLineField;
            }
            set
            {
                this.nodeLineField = value;
            }
        }

        public Transducer transducer
        {
            get
            {
                return this.transducerField;
            }
            set
            {
                this.transducerField = value;
            }
        }

        public MeasName measName
        {
            get
            {
                return this.measNameField;
            }
            set
            {
                this.measNameField = value;
            }
        }

        public Integration integration
        {
            get
            {
                return this.integrationField;
            }
            set
            {
                this.integrationField = value;
            }
        }

        public Detector detector
        {
            get
            {
                return this.detectorField;
            }
            set
            {
                this.detectorField = value;
            }
        }

        public AmplitudeScale scale
        {
            get
            {
                return this.scaleField;
            }
            set
            {
                this.scaleField = value;
            }
        }

        public Weighting weighting
        {
            get
            {
                return this.weightingField;
            }
            set
            {
                this.weightingField = value;
            }
        }

        [System.Xml.Serialization.SoapElementAttribute(IsNullable = true)]
        public string compPhysParam
        {
            get
            {
                return this.compPhysParamField;
            }
            set
            {
                this.compPhysParamField = value;
            }
        }

        [System.Xml.Serialization.SoapElementAttribute(IsNullable = true)]
        public string userPhysParam
        {
            get
            {
                return this.userPhysParamField;
            }
            set
            {
                this.userPhysParamField = value;
            }
        }

        [System.Xml.Serialization.SoapElementAttribute(IsNullable = true)]
        public string userPhysParam0
        {
            get
            {
                return this.userPhysParam0Field;
            }
            set
            {
                this.userPhysParam0Field = value;
            }
        }

        [System.Xml.Serialization.SoapElementAttribute(IsNullable = true)]
        public string userPhysParam1
        {
            get
            {
                return this.userPhysParam1Field;
            }
            set
            {
                this.userPhysParam1Field = value;
            }
        }

        [System.Xml.Serialization.SoapElementAttribute(IsNullable = true)]
        public string userPhysParam2
        {
            get
            {
                return this.userPhysParam2Field;
            }
            set
            {
                this.userPhysParam2Field = value;
            }
        }

        [System.Xml.Serialization.SoapElementAttribute(IsNullable = true)]
        public string compUnit
        {
            get
            {
                return this.compUnitField;
            }
            set
            {
                this.compUnitField = value;
            }
        }

        [System.Xml.Serialization.SoapElementAttribute(IsNullable = true)]
        public string userUnit
        {
            get
            {
                return this.userUnitField;
            }
            set
            {
                this.userUnitField = value;
            }
        }

        [System.Xml.Serialization.SoapElementAttribute(IsNullable = true)]
        public string userUnit0
        {
            get
            {
                return this.userUnit0Field;
            }
            set
            {
                this.userUnit0Field = value;
            }
        }

        [System.Xml.Serialization.SoapElementAttribute(IsNullable = true)]
        public string userUnit1
        {
            get
            {
                return this.userUnit1Field;
            }
            set
            {
                this.userUnit1Field = value;
            }
        }

        [System.Xml.Serialization.SoapElementAttribute(IsNullable = true)]
        public string userUnit2
        {
            get
            {
                return this.userUnit2Field;
            }
            set
            {
                this.userUnit2Field = value;
            }
        }

        [System.Xml.Serialization.SoapElementAttribute(IsNullable = true)]
        public string formulaDescription
        {
            get
            {
                return this.formulaDescriptionField;
            }
            set
            {
                this.formulaDescriptionField = value;
            }
        }

        public bool onActive
        {
            get
            {
                return this.onActiveField;
            }
            set
            {
                this.onActiveField = value;
            }
        }

        [System.Xml.Serialization.SoapElementAttribute(IsNullable = true)]
        public string activeText
        {
            get
            {
                return this.activeTextField;
            }
            set
            {
                this.activeTextField = value;
            }
        }

        [System.Xml.Serialization.SoapElementAttribute(IsNullable = true)]
        public string passiveText
        {
            get
            {
                return this.passiveTextField;
            }
            set
            {
                this.passiveTextField = value;
            }
        }

        [System.Xml.Serialization.SoapElementAttribute(IsNullable = true)]
        public string delayedText
        {
            get
            {
                return this.delayedTextField;
            }
            set
            {
                this.delayedTextField = value;
            }
        }

        [System.Xml.Serialization.SoapElementAttribute(IsNullable = true)]
        public string SlashSrefKey
        {
            get
            {
                return this.slashSrefKeyField;
            }
            set
            {
                this.slashSrefKeyField = value;
            }
        }

        public float SlashSrefMin
        {
            get
            {
                return this.slashSrefMinField;
            }
            set
            {
                this.slashSrefMinField = value;
            }
        }

        public float SlashSrefMax
        {
            get
            {
                return this.slashSrefMaxField;
            }
            set
            {
                this.slashSrefMaxField = value;
            }
        }

        public int SpectrumLines
        {
            get
            {
                return this.spectrumLinesField;
            }
            set
            {
                this.spectrumLinesField = value;
            }
        }

        public bool SpectrumTracking
        {
            get
            {
                return this.spectrumTrackingField;
            }
            set
            {
                this.spectrumTrackingField = value;
            }
        }

        public MeasName SlashSrefMeas
        {
            get
            {
                return this.slashSrefMeasField;
            }
            set
            {
                this.slashSrefMeasField = value;
            }
        }

        [System.Xml.Serialization.SoapElementAttribute(IsNullable = true)]
        public string SlashSmonKey
        {
            get
            {
                return this.slashSmonKeyField;
            }
            set
            {
                this.slashSmonKeyField = value;
            }
        }

        public MeasName SlashSmonMeas
        {
            get
            {
                return this.slashSmonMeasField;
            }
            set
            {
                this.slashSmonMeasField = value;
            }
        }
    }
}
