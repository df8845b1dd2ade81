namespace WorkPlanWebSyncService
{
    partial class WorkPlanWebSyncService
    {
        /// <summary>
        /// Påkrevd designervariabel.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Rydd opp alle ressurser som er i bruk.
        /// </summary>
        /// <param name="disposing">true hvis administrert ressurs skal bortskaffes; ellers false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Kode generert av komponentdesigner

        /// <summary> 
        /// Påkrevd metode for Designer-støtte – ikke endre 
        /// innholdet i denne metoden med kodeeditoren.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            // 
            // WorkPlanWebSyncService
            // 
            this.ServiceName = "Service1";
        }

        #endregion
    }
}
