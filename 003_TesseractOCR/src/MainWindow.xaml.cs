/*
 * A startup window that never stays open. Once its native window exists, it reads the database
 * path and the two OCR program paths from Config.xml into the static SolutionCommon settings. It
 * then opens a centred BaseWindow that hosts the main page, and closes itself.
 */
#region using命令の宣言
using System;
using System.Data;
using System.Windows;
using TesseractOCR.controls;
#endregion


namespace TesseractOCR
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : CsWindow
    {
        #region フォーム

        public MainWindow()
        {
            InitializeComponent();
            this.SourceInitialized += Basewin_SourceInitialized;
        }

        /// <summary>
        /// ロード時のイベント
        /// </summary>
        void Basewin_SourceInitialized(object sender, EventArgs e)
        {
            //config.xmlに記載のDBパスを保存
            DataSet dsConfigXml = new DataSet();
            // The relative file name is resolved against the current working directory.
            dsConfigXml.ReadXml(@"Config.xml");
            // Only the first row of the first table is read, so Config.xml must supply all three
            // values there. A missing column or a null value throws here.
            Common.SolutionCommon.DbFilePath = (string)dsConfigXml.Tables[0].Rows[0]["DataBaseFilePath"];
            Common.SolutionCommon.OCRManagerPath = (string)dsConfigXml.Tables[0].Rows[0]["OCRManagerPath"];
            Common.SolutionCommon.OCRPath = (string)dsConfigXml.Tables[0].Rows[0]["OCRPath"];

            // The paths are stored before the host window is built, so code it constructs already
            // sees them.
            var win = new BaseWindow(new pg01_0100_Main());
            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            win.Show();
            Close();
        }

        #endregion

    }
}
