/*
 * Looks up localized strings by ID in this assembly's embedded Strings resources through one
 * shared instance, and returns the ID itself when no string is found.
 */
using System.Text;
using System.Resources;


namespace NorsaVex.Compass
{
	public class TextRepository
	{
        public static readonly TextRepository Instance = new TextRepository();

		private const string resourceBaseName = "NorsaVex.ImportExport.CompassDb.Text.Strings";
		private ResourceManager resManage;


		private TextRepository()
		{
			resManage = new ResourceManager(resourceBaseName, this.GetType().Assembly);
		}

		public string GetText(string textID)
		{
			return resManage.GetString(textID) ?? textID;
		}
	}
}
