namespace NorsaVex.ImportExport
{
    public partial class SheetHandler
    {
        /// <summary>
        /// Detaches the sheet's Change and FollowHyperlink events, so the handler's own writes are
        /// not taken for user edits.
        /// </summary>
        public void DisableChange()
        {
            CurrentSheet.Change -= CurrentSheet_Change;
            CurrentSheet.FollowHyperlink -= CurrentSheet_FollowHyperlink;
        }

        public void EnableChange()
        {
            CurrentSheet.Change += CurrentSheet_Change;
            CurrentSheet.FollowHyperlink += CurrentSheet_FollowHyperlink;
        }

        public void DeleteSheet()
        {
            DisableChange();
            CurrentSheet.Delete();
        }
    }
}
