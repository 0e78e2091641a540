/*
 * Tests for the shared import/export core. They cover binary save and load of a definition and its
 * equality, finding plugins in an assembly by interface name, reflection-based change detection,
 * hashing of identifiers and input tags, synchronous requests, and how check states pass between
 * three-state tree nodes. The serializable sample clients and the sample request give the core
 * concrete types to work on. SyncRequestService runs each request on the calling thread as soon as
 * it is begun, so the request's state can be asserted straight after BeginSync.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Forms;
using NorsaVex.ImportExport;
using NorsaVex.ImportExport.IOCore;
using Xunit;

namespace NorsaVex.ImportExport.Tests
{
    /// <summary>
    /// Equality compares only Name, UpdateRate and RequiredImportType. GetHashCode returns the
    /// constant 0, which stays consistent with any result of that Equals.
    /// </summary>
    [Serializable]
    public class SampleImportClient : ImportClient
    {
        public SampleImportClient() { }
        /// <summary>
        /// Deserialization constructor that hands its arguments to the base, so a saved client can
        /// be loaded back as this type.
        /// </summary>
        protected SampleImportClient(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public override MeasurementTag GetMeasurementObject() { return null; }
        public override MeasurementTag GetMeasurementObject(int index) { return null; }
        public override string InfoKey { get { return Name; } }
        public override YesNoType IncludeTagsOnSheet { get; set; }
        public override bool Equals(object obj)
        {
            var other = obj as SampleImportClient;
            return other != null && other.Name == Name && other.UpdateRate == UpdateRate && other.RequiredImportType == RequiredImportType;
        }
        public override int GetHashCode() { return 0; }
    }

    [Serializable]
    public class SampleExportClient : ExportClient
    {
        /// <summary>
        /// The round-trip test changes this field after loading and then expects the definitions to
        /// differ, so the definition's equality must reach it.
        /// </summary>
        public string Target;
    }

    public class SampleRequest : Request
    {
        public bool Fail;
        /// <summary>
        /// Throws only when Fail is set, so the test can see a request that fails in DoRequest end
        /// with the Error result.
        /// </summary>
        protected override void DoRequest() { if (Fail) throw new InvalidOperationException("fail"); }
    }

    public class SyncRequestService : IRequestService
    {
        public bool ServerConnectionOkCheck { get { return true; } }
        public double ServerState { get { return 0; } }
        public event Request.DelegateForRequest ActiveRequestsEvent;
        /// <summary>
        /// Runs the request at once on the caller's thread, whatever isSynchronous says, and raises
        /// no event.
        /// </summary>
        public void BeginRequest(Request request, bool isSynchronous) { request.DoRequestCalledFromController(); }
        public void ShowRequestView() { }
    }

    public class ReflectSample
    {
        public int Counted;
        /// <summary>
        /// ReflectChanges skips this field: two samples that differ only here are reported as
        /// unchanged.
        /// </summary>
        [ReflectIgnore] public int Ignored;
        public int[] Values;
        public object[] Items;
    }

    public class IOCoreTests
    {
        [Fact]
        public void ConfigurationSavedAndLoadedIsEqual()
        {
            var def = new ImportExportDefinition
            {
                VersionId = "1",
                Exporter = new SampleExportClient { Name = "out", Target = "t", RequiredExportType = typeof(SampleExportClient) },
                Importers = new List<ImportClient> { new SampleImportClient { Name = "in", UpdateRate = 5, RequiredImportType = typeof(SampleImportClient) } }
            };
            string file = Path.GetTempFileName();
            // The save and load round trip must give a definition equal to the one saved,
            // including the nested exporter and importer.
            ClientSetup.SaveBinaryDocument(def, file);
            var loaded = ClientSetup.LoadBinaryDocument(file) as ImportExportDefinition;
            Assert.NotNull(loaded);
            Assert.True(def.Equals(loaded));
            ((SampleExportClient)loaded.Exporter).Target = "other";
            Assert.False(def.Equals(loaded));

            // Neither a plain text file nor a serialized object of another type is accepted: each
            // loads as null instead of throwing.
            File.WriteAllText(file, "not a configuration");
            Assert.Null(ClientSetup.LoadBinaryDocument(file));
            ClientSetup.SaveBinaryDocument(new System.Text.StringBuilder("other object"), file);
            Assert.Null(ClientSetup.LoadBinaryDocument(file));
            // Saving under a path whose parent is a file must throw.
            Assert.ThrowsAny<Exception>(() => ClientSetup.SaveBinaryDocument(def, Path.Combine(file, "in a file.cxport")));
        }

        [Fact]
        public void PluginsAreFoundInAnAssembly()
        {
            // Searches this test assembly for types implementing the interface named by its full
            // name; TestImportPlugin must be among the results.
            var plugins = new PluginHandler().LoadPluginFromAssembly(typeof(IOCoreTests).Assembly.Location, typeof(IImportExportPlugin).FullName);
            Assert.Contains(plugins, p => p is TestImportPlugin);
        }

        [Fact]
        public void ReflectChangesReportsChangedFieldsButNotIgnoredOnes()
        {
            string[] changed;
            // One field differs, so exactly one name comes back in changed.
            Assert.True(new ReflectChanges(new ReflectSample { Counted = 1 }, new ReflectSample { Counted = 2 }).HasChanged(out changed));
            Assert.Single(changed);
            Assert.False(new ReflectChanges(new ReflectSample { Ignored = 1 }, new ReflectSample { Ignored = 2 }).HasChanged(out changed));

            // Arrays are compared element by element. {1,2} against {1,3} is a change, "a" against
            // null is a change, and null against null is not.
            Assert.True(new ReflectChanges(new ReflectSample { Values = new[] { 1, 2 } }, new ReflectSample { Values = new[] { 1, 3 } }).HasChanged(out changed));
            Assert.True(new ReflectChanges(new ReflectSample { Items = new object[] { "a" } }, new ReflectSample { Items = new object[] { null } }).HasChanged(out changed));
            Assert.False(new ReflectChanges(new ReflectSample { Items = new object[] { null } }, new ReflectSample { Items = new object[] { null } }).HasChanged(out changed));
        }

        [Fact]
        public void EqualIdentifiersAndInputTagsAreFoundInHashedCollections()
        {
            Func<Identifier> id = () => new Identifier { IdType = typeof(string), IdName = "Tag", IdValue = "Pump" };
            // Identifiers built separately with the same type, name and value must compare and
            // hash as equal. So must input tags built from such identifiers. A tag with no
            // identifiers differs from a tag with one.
            Assert.Contains(id(), new HashSet<Identifier> { id() });
            Assert.Contains(new InputTag { Identifiers = new[] { id() } }, new HashSet<InputTag> { new InputTag { Identifiers = new[] { id() } } });
            Assert.False(new InputTag().Equals(new InputTag { Identifiers = new[] { id() } }));
        }

        [Fact]
        public void SynchronousRequestEndsOkOrError()
        {
            var ok = new SampleRequest { RequestService = new SyncRequestService() };
            // BeginSync returns after the request has finished, because SyncRequestService runs it
            // inline.
            ok.BeginSync();
            Assert.Equal(Request.States.Finished, ok.State);
            Assert.Equal(Request.FinishedResults.Ok, ok.FinishedResult);

            var failing = new SampleRequest { Fail = true, RequestService = new SyncRequestService() };
            failing.BeginSync();
            Assert.Equal(Request.FinishedResults.Error, failing.FinishedResult);
        }

        [Fact]
        public void CheckStatePassesToChildrenAndParents()
        {
            var parent = new ThreeStateTreeNode("p");
            var a = new ThreeStateTreeNode("a");
            var b = new ThreeStateTreeNode("b");
            parent.Nodes.Add(a);
            parent.Nodes.Add(b);

            // Setting the parent's state is not enough on its own; UpdateStateOfRelatedNodes
            // passes Checked down to both children.
            parent.CheckState = CheckState.Checked;
            parent.UpdateStateOfRelatedNodes();
            Assert.Equal(CheckState.Checked, a.CheckState);
            // The bool Checked property follows the three-state value set through the parent.
            Assert.True(b.Checked);

            b.CheckState = CheckState.Unchecked;
            // With one child unchecked and the other still checked, updating from that child
            // leaves the parent Indeterminate.
            b.UpdateStateOfRelatedNodes();
            Assert.Equal(CheckState.Indeterminate, parent.CheckState);
        }
    }
}
