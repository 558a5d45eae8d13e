/*
 * Edits the layout of one report's OCR read areas: a background image with rectangular frames on
 * an InkCanvas, each frame tied to a FileItem holding its name, read type, character white and
 * black lists, return flag and remarks. The id-taking constructor loads the frames for a report
 * from T_ReportLayoutDetail through the nested ViewModel and looks up a stored background image,
 * but the frames' Borders reach the canvas only when the Loaded event runs, which also wires the
 * host window's function keys. lstReadAreas and the canvas children are kept in step by matching
 * each item's BorderArea reference. Saving sends inserts, updates and a delete of vanished rows as
 * one batch, then copies any newly picked background image beside the stored ones under the report
 * id.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using TesseractOCR.controls;
using TesseractOCR.modelbase;
using Path = System.IO.Path;

namespace TesseractOCR
{
    /// <summary>
    /// pg02_0210_Rpt.xaml の相互作用ロジック
    /// </summary>
    public partial class pg02_0210_Rpt : CsPage
	{
        /// <summary>
        /// The single view model for the page; it becomes the DataContext at the end of the
        /// id-taking constructor, after RefreshData has filled it.
        /// </summary>
        ViewModel ThisViewModel = new ViewModel();
        /// <summary>
        /// Path of a background image picked with F1 during this session; it stays empty when the
        /// background came from the stored folder, so F9 copies a file only after a new pick.
        /// </summary>
        string fstrFilePath = "";

        /// <summary>
        /// Leaves strRptId empty, loads no data and sets neither a DataContext nor any event
        /// handlers.
        /// </summary>
        public pg02_0210_Rpt()
        {
            InitializeComponent();
        }

        public pg02_0210_Rpt(string strrptId)
        {
            InitializeComponent();

            // The id must be set before RefreshData, which filters rows by it; UpdateReportData
            // later parses it as an int.
            ThisViewModel.strRptId = strrptId;
            ThisViewModel.RefreshData();


            if (ThisViewModel.strRptId != "")
            {
                //背景ファイルパスの取得
                string currentPath = System.IO.Directory.GetCurrentDirectory();

                // The background folder is resolved against the current working directory, both
                // here and in the copy made when saving.
                string transferPath = System.IO.Path.Combine(currentPath, SolutionCommon.BackGroundImageDirectoryForReportDetail);

                if (System.IO.Directory.Exists(transferPath))
                {
                    // A stored background is found by comparing each file name without its
                    // extension to the report id, so a file named 12 or 12.png matches id 12; the
                    // first match in enumeration order is used and the loop stops.
                    foreach (string file in System.IO.Directory.GetFiles(transferPath))
                    {
                        string fileName = System.IO.Path.GetFileNameWithoutExtension(file);

                        if (fileName == ThisViewModel.strRptId)
                        {
                            this.SetImage(file);

                            break;
                        }
                    }
                }
            }

            this.DataContext = ThisViewModel;
            // Only registers the Loaded handler; the frame Borders and the function-key buttons
            // are set up there, not here.
            this.SetEvents();

			// These two handlers keep the selected-item editor and lstReadAreas in step with what
			// the user does on the canvas.
			ikcReadItemCanvas.SelectionChanged += IkcReadItemCanvas_SelectionChanged;
            ikcReadItemCanvas.PreviewKeyUp += IkcReadItemCanvas_PreviewKeyUp;
        }

        /// <summary>
        /// Delキー押下イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IkcReadItemCanvas_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            //Delキー押下の場合
            if (e.Key == Key.Delete)
            {
                //画面上の情報更新を行う
                this.RefreshReadArea();
            }
        }

        /// <summary>
        /// Removes from lstReadAreas every item whose BorderArea is no longer a child of the
        /// canvas; it runs after a Delete key press and before saving. Example: with items A, B and
        /// C and only the Borders of A and C still on the canvas, delItem holds B and only B is
        /// removed. Items are collected first and removed afterwards so lstReadAreas is not changed
        /// while it is being enumerated.
        /// </summary>
        private void RefreshReadArea()
        {
            List<Border> lstBorder = new List<Border>();
            List<ViewModel.FileItem> delItem = new List<ViewModel.FileItem>();

            foreach (var item in ikcReadItemCanvas.Children)
            {
                // Each child is cast to Border; every child this page adds to the canvas is a
                // FileItem.BorderArea.
                lstBorder.Add((Border)item);
            }
            foreach (ViewModel.FileItem item in ThisViewModel.lstReadAreas)
            {
                if (lstBorder.Any(c => c == item.BorderArea) == false)
                {
                    delItem.Add(item);
                }
            }

            for (int i = delItem.Count - 1; 0 <= i; i--)
            {
                ThisViewModel.lstReadAreas.Remove(delItem[i]);
            }
        }
        /// <summary>
        /// Points SelectedFileItem at the FileItem whose Border is the one selected frame. With no
        /// frame or several frames selected, or a selected element with no matching item,
        /// SelectedFileItem keeps its previous value.
        /// </summary>
        private void IkcReadItemCanvas_SelectionChanged(object sender, EventArgs e)
        {
            //キャンバス内でそれぞれの項目枠が変更された場合

            //選択オブジェクトが1つの場合
            if (ikcReadItemCanvas.GetSelectedElements().Count == 1)
            {
                Border obj = (Border)ikcReadItemCanvas.GetSelectedElements()[0];

                //選択した枠を特定し、画面下部に表示する
                foreach (ViewModel.FileItem item in ThisViewModel.lstReadAreas)
                {
                    if (obj == item.BorderArea)
                    {
                        ThisViewModel.SelectedFileItem = item;
                        return;
                    }
                }
            }
        }

        #region ボタン押下イベント周辺
        /// <summary>
        /// 初期表示イベントを設定する
        /// </summary>
        private void SetEvents()
        {
            this.Loaded += pg02_0210_Rpt_Loaded_SetEventsToBaseWindow;
        }
        /// <summary>
        /// 初期表示イベントのうち、基底ウィンドウに関する処理を行う
        /// </summary>
        private void pg02_0210_Rpt_Loaded_SetEventsToBaseWindow(object sender, RoutedEventArgs e)
        {
            // Relabels the host window's function-key buttons and attaches this page's handlers:
            // F1 loads an image, F5 adds a frame, F7 imports, F8 exports, F9 saves and F12 closes.
            this.BaseWindow.btnF1.Content = "画像読込";
            this.BaseWindow.btnF1.Click += new RoutedEventHandler(F1Button_Click);
            this.BaseWindow.btnF5.Content = "読取枠追加";
            this.BaseWindow.btnF5.Click += new RoutedEventHandler(F5Button_Click);
            this.BaseWindow.btnF7.Content = "ｲﾝﾎﾟｰﾄ";
            this.BaseWindow.btnF7.Click += new RoutedEventHandler(F7Button_Click);
            this.BaseWindow.btnF8.Content = "ｴｸｽﾎﾟｰﾄ";
            this.BaseWindow.btnF8.Click += new RoutedEventHandler(F8Button_Click);
            this.BaseWindow.btnF9.Content = "保存";
            this.BaseWindow.btnF9.Click += new RoutedEventHandler(F9Button_Click);
            this.BaseWindow.btnF12.Content = "終了";
            this.BaseWindow.btnF12.Click += new RoutedEventHandler(F12Button_Click);


            //初期表示データを表示する
            SetInitialBorder();
        }

        /// <summary>
        /// Puts the Border of each item RefreshData loaded onto the canvas; RefreshData already set
        /// their stored positions and sizes on the Borders.
        /// </summary>
        private void SetInitialBorder()
        {
            foreach (ViewModel.FileItem item in ThisViewModel.lstReadAreas)
            {
                ikcReadItemCanvas.Children.Add(item.BorderArea);
            }
        }

        /// <summary>
        /// 保存ボタンクリック時の処理
        /// </summary>
        private void F9Button_Click(object sender, RoutedEventArgs e)
        {
            // Pruning first keeps frames deleted on the canvas out of the insert and update
            // statements, so their ids are also missing from the list the delete statement keeps,
            // and their rows are removed.
            this.RefreshReadArea();

            //DB登録を行う
            ThisViewModel.UpdateReportData();

            //背景ファイルを取得した場合には
            if (fstrFilePath != "")
            {
                //背景ファイルのコピーを行う
                string currentPath = System.IO.Directory.GetCurrentDirectory();

                // The copy is named with the bare report id and no extension, which matches the
                // constructor's lookup after it strips extensions; overwriting is allowed, so a
                // new pick replaces the previous stored image.
                string transferPath = Path.Combine(currentPath, SolutionCommon.BackGroundImageDirectoryForReportDetail);

                if (System.IO.Directory.Exists(transferPath) == false)
                {
                    System.IO.Directory.CreateDirectory(transferPath);
                }
                System.IO.File.Copy(fstrFilePath, Path.Combine(transferPath, ThisViewModel.strRptId), true);
            }

            ProjectCommon.ShowMessage(BaseWindow, "データを更新しました。", MessageBoxButton.OK);

        }

        /// <summary>
        /// 枠追加ボタンクリック時の処理
        /// </summary>
        private void F5Button_Click(object sender, RoutedEventArgs e)
        {
            // The pointer position relative to the canvas is read before anything is added.
            // Example: F5 with the pointer over the canvas at (120, 45) puts the new frame's
            // top-left corner there; with the pointer outside the canvas, or at a negative
            // coordinate, the frame goes to (0, 0).
            Point p = Mouse.GetPosition(ikcReadItemCanvas);

            ViewModel.FileItem item = new ViewModel.FileItem();
            // The item goes into lstReadAreas and its Border onto the canvas together, so
            // RefreshReadArea keeps it.
            ThisViewModel.lstReadAreas.Add(item);

            ikcReadItemCanvas.Children.Add(item.BorderArea);

            if (ikcReadItemCanvas.IsMouseOver == true)
            {
                if (p.X >= 0 && p.Y >= 0)
                {
                    InkCanvas.SetTop(item.BorderArea, p.Y);
                    InkCanvas.SetLeft(item.BorderArea, p.X);

                }
                else
                {
                    InkCanvas.SetTop(item.BorderArea, 0);
                    InkCanvas.SetLeft(item.BorderArea, 0);
                }
            }
            else
            {
                InkCanvas.SetTop(item.BorderArea, 0);
                InkCanvas.SetLeft(item.BorderArea, 0);
            }
        }
        /// <summary>
        /// 画像読込ボタンクリック時処理
        /// </summary>
        private void F1Button_Click(object sender, RoutedEventArgs e)
        {
            // OpenFileDialogのインスタンスを生成
            var ofd = new Microsoft.Win32.OpenFileDialog();

            // ファイルダイアログを表示
            ofd.Title = "画像を選択してください。";
            ofd.Filter = "画像ファイル|*.gif;*.png;*.jpeg;*.jpg;*.bmp|すべてのファイル|*.*";

            var result = ofd.ShowDialog();
            // Only a confirmed dialog changes fstrFilePath; the image is shown at once but stored
            // only when F9 saves.
            if (result == true)
            {
                //背景ファイルのパスを記録する
                fstrFilePath = ofd.FileName;

                SetImage(fstrFilePath);
            }

        }
        /// <summary>
        /// インポートボタンクリック時の処理
        /// </summary>
        private void F7Button_Click(object sender, RoutedEventArgs e)
        {
            // OpenFileDialogのインスタンスを生成
            var ofd = new Microsoft.Win32.OpenFileDialog();

            // ファイルダイアログを表示
            ofd.Title = "帳票定義ファイルを選択してください。";
            ofd.Filter = "xmlファイル|*.xml|すべてのファイル|*.*";

            var result = ofd.ShowDialog();
            // Imported frames are appended to those already shown rather than replacing them, and
            // reach the database only when F9 saves.
            if (result == true)
            {
                //帳票定義のインポートを行う
                this.ImportFile(ofd.FileName);

                ProjectCommon.ShowMessage(BaseWindow, "帳票定義のインポートが完了しました。", MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// エクスポートボタンクリック時の処理
        /// </summary>
        private void F8Button_Click(object sender, RoutedEventArgs e)
        {
            // SaveFileDialogのインスタンスを生成
            var sfd = new Microsoft.Win32.SaveFileDialog();

            // ファイルダイアログを表示
            sfd.Title = "帳票定義ファイルの出力先を指定してください。";
            sfd.Filter = "xmlファイル|*.xml|すべてのファイル|*.*";

            var result = sfd.ShowDialog();
            // ExportFile reads the rows already stored in the database, so frame changes not yet
            // saved with F9 are not in the file.
            if (result == true)
            {
                //帳票レイアウト定義のエクスポートを行う
                this.ExportFile(sfd);

                ProjectCommon.ShowMessage(BaseWindow, "帳票定義のエクスポートが完了しました。", MessageBoxButton.OK);
            }

        }
        /// <summary>
        /// 終了ボタンクリック時の処理
        /// </summary>
        private void F12Button_Click(object sender, RoutedEventArgs e)
        {
            BaseWindow.Close();
        }
        #endregion


        #region ファイル関連メソッド
        /// <summary>
        /// ファイルをエクスポートする
        /// </summary>
        private void ExportFile(Microsoft.Win32.SaveFileDialog saveFileDialog)
        {
            // Reads every column of this report's rows from T_ReportLayoutDetail, ordered by
            // intItemId, and writes them as XML into the stream the save dialog opens.
            // DataTable.WriteXml with a TextWriter writes no schema, so ImportFile gets every
            // value back as a string.
            Common.DataBaseAccess dba = new Common.DataBaseAccess(Common.SolutionCommon.DbFilePath);

            List<Common.DataBaseAccess.ExecutionSQL> lstExeSql = new List<Common.DataBaseAccess.ExecutionSQL>();
            Common.DataBaseAccess.ExecutionSQL exeSql;

            exeSql = new Common.DataBaseAccess.ExecutionSQL();
            exeSql.Type = Common.DataBaseAccess.ExecutionSQL.SqlType.SELECT;

            string ExecuteSQL = "";
            ExecuteSQL += " SELECT T_RptDetail.*   ";
            ExecuteSQL += " FROM T_ReportLayoutDetail AS T_RptDetail";
            ExecuteSQL += " WHERE intReportId = @intReportId ";
            ExecuteSQL += " ORDER BY intItemId";



            exeSql.ExecuteSQL = ExecuteSQL;

            exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intReportId", ThisViewModel.strRptId));

            // The table name is the key used to pick this result out of the DataSet that GetDatas
            // returns.
            exeSql.TableName = "DtExport";

            lstExeSql.Add(exeSql);

            DataTable dt = dba.GetDatas(lstExeSql).Tables[exeSql.TableName];

            using (var stream = saveFileDialog.OpenFile())
            {
                using (var writer = new System.IO.StreamWriter(stream))
                {
                    dt.WriteXml(writer);
                }
            }
        }
        /// <summary>
        /// ファイルをインポートする
        /// </summary>
        /// <param name="path"></param>
        private void ImportFile(string path)
        {
            // Turns each row of the first table in the XML file into a new FileItem and canvas
            // frame, reading the columns ExportFile writes. Since the file carries no types,
            // values are cast as strings and numbers go through int.Parse, so an exported intX of
            // 120 arrives as the text 120 and becomes 120. strFileId stays empty, so saving
            // inserts these as new rows with fresh item ids rather than updating the exported
            // ones.
            DataSet dsImport;

            dsImport = new DataSet();
            dsImport.ReadXml(path);

            foreach (DataRow dr in dsImport.Tables[0].Rows)
            {
                ViewModel.FileItem item = new ViewModel.FileItem();
                ThisViewModel.lstReadAreas.Add(item);

                item.strItemName = (string)dr["txtItemName"];
                item.strReadType = (string)dr["txtReadType"];
                // strReadType was set just before, so any preset white list it chose is replaced
                // by the list from the file.
                item.strWhiteList = (string)dr["txtReadWhiteList"];
                item.strBlackList = (string)dr["txtReadBlackList"];
                // Only the text 1 turns the return flag on; any other value, such as 0, turns it
                // off.
                if ((string)dr["intReturnEnable"] == "1")
                {
                    item.blnReturnEnable = true;
                }
                else
                {
                    item.blnReturnEnable = false;
                }
                InkCanvas.SetTop(item.BorderArea, int.Parse((string)dr["intY"]));
                InkCanvas.SetLeft(item.BorderArea, int.Parse((string)dr["intX"]));
                item.BorderArea.Width = int.Parse((string)dr["intWidth"]);
                item.BorderArea.Height = int.Parse((string)dr["intHeight"]);
                item.strRemarks = (string)dr["txtRemarks"];

                // Added to both lstReadAreas and the canvas, so the pruning before saving keeps
                // it.
                ikcReadItemCanvas.Children.Add(item.BorderArea);
            }
        }
        /// <summary>
        /// Shows filePath as the page's background image and returns true; a null or empty path
        /// returns false and leaves the current image in place.
        /// </summary>
        public bool SetImage(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            BitmapImage imageSource = new BitmapImage();
            imageSource.BeginInit();
            imageSource.UriSource = (new Uri(filePath));
            // 読込後にファイルを閉じ、保存時の背景ファイルの上書きを妨げない
            imageSource.CacheOption = BitmapCacheOption.OnLoad;
            imageSource.EndInit();

            this.image.Source = imageSource;
            // 読取枠を画像のピクセル座標で保存するため、DPI に関わらずピクセルサイズで表示する
            this.image.Width = imageSource.PixelWidth;
            this.image.Height = imageSource.PixelHeight;

            return true;
        }
        #endregion

        #region ウィンドウサイズ変更メソッド
        /// <summary>
        /// Resizes the host window by 10% per call in the chosen direction, then snaps both sides
        /// to their minimums when either side falls below its own. Example with MinHeight 500: a
        /// height of 540 shrinks to 486, which is under 500, so the height becomes MinHeight and
        /// the width becomes MinWidth even if the width was still above its minimum.
        /// </summary>
        private void ChangeWindowSize(bool isZoom)
        {
            // 元のサイズからわずかに拡大 or 縮小させる
            int directionFlag = isZoom ? 1 : -1; // 大きくするか・小さくするか
            // Each step is 10% of the host window's current size: 600 grows to 660, then 726, and
            // 600 shrinks to 540.
            this.BaseWindow.Height += this.BaseWindow.Height * 0.1 * directionFlag; // 少しだけ大きく... といっても10%
            this.BaseWindow.Width += this.BaseWindow.Width * 0.1 * directionFlag;
            // 最小値に達したなら最小サイズで固定
            if (this.BaseWindow.Height < this.BaseWindow.MinHeight || this.BaseWindow.Width < this.BaseWindow.MinWidth)
            {
                this.BaseWindow.Height = this.BaseWindow.MinHeight;
                this.BaseWindow.Width = this.BaseWindow.MinWidth;
            }
        }
        private void plusButton_Click(object sender, RoutedEventArgs e)
        {
            ChangeWindowSize(true); // 大きく

        }

        private void minusButton_Click(object sender, RoutedEventArgs e)
        {
            ChangeWindowSize(false); // 小さく
        }

        private void Window_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Rotating the wheel forward gives a positive Delta and enlarges; a zero or negative
            // Delta shrinks.
            ChangeWindowSize(e.Delta > 0); // マウスのホイールの回転
        }
        #endregion

        #region ClassViewModel
        /// <summary>
        /// Holds the report id, the read-area items and the current selection, and builds the SQL
        /// that loads and saves this report's T_ReportLayoutDetail rows.
        /// </summary>
        public class ViewModel : modelbase.ViewModelBase
        {
            public string strRptId = "";
            public string strBackgroundFIlePath = "";
            /// <summary>
            /// A plain List with no change notification; whenever the page adds an item here, it
            /// adds that item's Border to the canvas itself.
            /// </summary>
            public List<ViewModel.FileItem> lstReadAreas = new List<ViewModel.FileItem>();

            private FileItem _selectedFileItem;
            /// <summary>
            /// The setter raises change notification on every assignment, even when the same item
            /// is assigned again.
            /// </summary>
            public FileItem SelectedFileItem
            {
                get
                {
                    return _selectedFileItem;
                }
                set
                {
                    _selectedFileItem = value;
                    this.NotifyPropertyChanged("SelectedFileItem");
                }
            }
            #region コンボボックスライン

            private ObservableCollection<ProjectCommon.ComboboxItem> _comboReadTyle;

            /// <summary>
            /// Holds five read types; each Value is a SolutionCommon read-type constant of the kind
            /// FileItem.strReadType compares against.
            /// </summary>
            public ObservableCollection<ProjectCommon.ComboboxItem> ComboReadType
            {
                get
                {
                    return _comboReadTyle;
                }
                set
                {
                    _comboReadTyle = value;
                    this.NotifyPropertyChanged("ComboReadType");
                }
            }

            #endregion
            #region コンストラクタ
            public ViewModel()
            {
                //コンボボックス値を設定する
                ComboReadType = new ObservableCollection<ProjectCommon.ComboboxItem>();

                ComboReadType.Add(new ProjectCommon.ComboboxItem
                {
                    Name = "印字文字",
                    Value = SolutionCommon.ReadType_01_PrintWords
                });
                ComboReadType.Add(new ProjectCommon.ComboboxItem
                {
                    Name = "印字数字",
                    Value = SolutionCommon.ReadType_02_PrintNumbers
                });
                ComboReadType.Add(new ProjectCommon.ComboboxItem
                {
                    Name = "印字カタカナ",
                    Value = SolutionCommon.ReadType_03_PrintKatakana
                });
                ComboReadType.Add(new ProjectCommon.ComboboxItem
                {
                    Name = "印字ひらがな",
                    Value = SolutionCommon.ReadType_04_PrintHiragana
                });
                ComboReadType.Add(new ProjectCommon.ComboboxItem
                {
                    Name = "バーコード",
                    Value = SolutionCommon.ReadType_09_Barcode
                });
            }
            #endregion
            /// <summary>
            /// データの取得を行う
            /// </summary>
            public void RefreshData()
            {

                // Loads every detail row for strRptId into new FileItems and appends them to
                // lstReadAreas; the list is not cleared first. Columns are cast directly, so
                // intItemId, intReturnEnable, intX, intY, intWidth and intHeight must come back as
                // Int32 values; txtRemarks alone may be null and then becomes an empty string.
                Common.DataBaseAccess dba = new Common.DataBaseAccess(Common.SolutionCommon.DbFilePath);

                List<Common.DataBaseAccess.ExecutionSQL> lstExeSql = new List<Common.DataBaseAccess.ExecutionSQL>();
                Common.DataBaseAccess.ExecutionSQL exeSql;

                exeSql = new Common.DataBaseAccess.ExecutionSQL();
                exeSql.Type = Common.DataBaseAccess.ExecutionSQL.SqlType.SELECT;

                string ExecuteSQL = "";
                ExecuteSQL += " SELECT intItemId ";
                ExecuteSQL += "       ,txtItemName ";
                ExecuteSQL += "       ,txtReadType ";
                ExecuteSQL += "       ,txtReadWhiteList ";
                ExecuteSQL += "       ,txtReadBlackList ";
                ExecuteSQL += "       ,intReturnEnable ";
                ExecuteSQL += "       ,intX ";
                ExecuteSQL += "       ,intY ";
                ExecuteSQL += "       ,intWidth ";
                ExecuteSQL += "       ,intHeight ";
                ExecuteSQL += "       ,txtRemarks ";
                ExecuteSQL += " FROM T_ReportLayoutDetail AS T_RptDetail ";
                ExecuteSQL += " WHERE T_RptDetail.intReportId = @intReportId ";

                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intReportId", strRptId));

                exeSql.ExecuteSQL = ExecuteSQL;

                exeSql.TableName = "DtReportDetail";

                lstExeSql.Add(exeSql);

                DataTable dtRptDetail = dba.GetDatas(lstExeSql).Tables[exeSql.TableName];

                foreach (DataRow dRow in dtRptDetail.Rows)
                {
                    ViewModel.FileItem item = new ViewModel.FileItem();

                    // Only loaded rows get a strFileId, which marks them for UPDATE on save; items
                    // created in the page keep it empty and are inserted.
                    item.strFileId = ((int)dRow["intItemId"]).ToString();
                    item.strItemName = (string)dRow["txtItemName"];
                    item.strReadType = (string)dRow["txtReadType"];
                    item.strWhiteList = (string)dRow["txtReadWhiteList"];
                    item.strBlackList = (string)dRow["txtReadBlackList"];
                    // Any value other than 1 leaves blnReturnEnable at its default false.
                    if ((int)dRow["intReturnEnable"] == 1)
                    {
                        item.blnReturnEnable = true;
                    }
                    // Position and size are kept on the Border as InkCanvas attached properties
                    // plus Width and Height, and the SQL builders read them back from there, so
                    // canvas moves and resizes are saved.
                    InkCanvas.SetLeft(item.BorderArea, (int)dRow["intX"]);
                    InkCanvas.SetTop(item.BorderArea, (int)dRow["intY"]);
                    item.BorderArea.Width = (int)dRow["intWidth"];
                    item.BorderArea.Height = (int)dRow["intHeight"];
                    item.strRemarks = dRow["txtRemarks"] as string ?? "";

                    this.lstReadAreas.Add(item);
                }
            }

            /// <summary>
            /// データの更新を行う
            /// </summary>
            public void UpdateReportData()
            {

                // Builds one batch for ExecuteSQL_InsUpdDel: an INSERT for each item without a
                // strFileId, an UPDATE for each item with one, both in list order, and last a
                // DELETE of this report's rows whose ids are not among the items kept.
                Common.DataBaseAccess dba = new Common.DataBaseAccess(Common.SolutionCommon.DbFilePath);

                List<Common.DataBaseAccess.ExecutionSQL> lstExeSql = new List<Common.DataBaseAccess.ExecutionSQL>();

                //新規登録数分の連番を取得
                int itemCount = 0;

                // Asks for as many new item ids as there are unsaved items and hands them out in
                // list order. Example: for items [saved 3, new, saved 7, new], two ids are
                // requested; if they come back as 8 and 9, the first new item gets 8 and the
                // second gets 9.
                List<int> itemIds = dba.GetNewItemId(int.Parse(this.strRptId), this.lstReadAreas.Count(c => c.strFileId == ""));

                List<string> fileIds = new List<string>();


                foreach (FileItem item in this.lstReadAreas)
                {
                    Common.DataBaseAccess.ExecutionSQL exeSql;

                    if (item.strFileId == "")
                    {
                        // The new id is written back to the item, so a later save on the same page
                        // updates that row instead of inserting it again.
                        item.strFileId = itemIds[itemCount].ToString();
                        itemCount++;

                        exeSql = this._GetInsertReportDetailExeSql(item.strFileId, item);

                    }
                    else
                    {
                        exeSql = this._GetUpdateReportDetailExeSql(item);
                    }

                    // Every kept id, old or new, goes into the list that the DELETE leaves alone;
                    // with the example above it joins as 3,8,7,9.
                    fileIds.Add(item.strFileId);
                    
                    lstExeSql.Add(exeSql);
                }

                // The joined list is split again into separate parameters by
                // _GetDeleteReportDetailExeSql.
                Common.DataBaseAccess.ExecutionSQL exeDelSql = this._GetDeleteReportDetailExeSql(string.Join(",", fileIds));

                lstExeSql.Add(exeDelSql);

                dba.ExecuteSQL_InsUpdDel(lstExeSql);

            }
            /// <summary>
            /// 帳票詳細更新用SQL取得
            /// </summary>
            /// <param name="item">Grid情報</param>
            /// <returns></returns>
            private Common.DataBaseAccess.ExecutionSQL _GetUpdateReportDetailExeSql(FileItem item)
            {
                // Builds an UPDATE of one existing row keyed by report id and strFileId, writing
                // every editable column from the item. The return flag becomes 1 or 0, and X, Y,
                // width and height come from the Border's InkCanvas.Left, InkCanvas.Top, Width and
                // Height.
                Common.DataBaseAccess.ExecutionSQL exeSql;

                exeSql = new Common.DataBaseAccess.ExecutionSQL();
                exeSql.Type = Common.DataBaseAccess.ExecutionSQL.SqlType.UPDATE;

                string ExecuteSQL = "";
                ExecuteSQL += " UPDATE  T_ReportLayoutDetail   ";
                ExecuteSQL += " SET  ";
                ExecuteSQL += "         txtItemName = @txtItemName";
                ExecuteSQL += "        ,txtReadType = @txtReadType ";
                ExecuteSQL += "        ,txtReadWhiteList = @txtReadWhiteList ";
                ExecuteSQL += "        ,txtReadBlackList = @txtReadBlackList ";
                ExecuteSQL += "        ,intReturnEnable = @intReturnEnable";
                ExecuteSQL += "        ,intX = @intX ";
                ExecuteSQL += "        ,intY = @intY ";
                ExecuteSQL += "        ,intWidth = @intWidth ";
                ExecuteSQL += "        ,intHeight = @intHeight ";
                ExecuteSQL += "        ,txtRemarks = @txtRemarks ";
                ExecuteSQL += " WHERE intReportId = @intReportId ";
                ExecuteSQL += " AND   intItemId = @intItemId ";

                exeSql.ExecuteSQL = ExecuteSQL;

                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intReportId", strRptId));
                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intItemId", item.strFileId));
                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtItemName", item.strItemName));
                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtReadType", item.strReadType));
                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtReadWhiteList", item.strWhiteList));
                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtReadBlackList", item.strBlackList));
                if (item.blnReturnEnable == true)
                {
                    exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intReturnEnable", 1));
                }
                else
                {
                    exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intReturnEnable", 0));
                }
                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intX", InkCanvas.GetLeft(item.BorderArea)));
                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intY", InkCanvas.GetTop(item.BorderArea)));
                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intWidth", item.BorderArea.Width));
                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intHeight", item.BorderArea.Height));
                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtRemarks", item.strRemarks));

                return exeSql;
            }
            /// <summary>
            /// 帳票詳細削除用SQL取得
            /// </summary>
            /// <param name="fileids">画面上の表示itemのID配列</param>
            /// <returns></returns>
            private Common.DataBaseAccess.ExecutionSQL _GetDeleteReportDetailExeSql(string fileids)
            {
                // Builds a DELETE of this report's rows whose intItemId is not in the given
                // comma-separated list, binding one named parameter per id rather than putting the
                // ids into the SQL text. Example: 3,8 gives @intItemId0 = 3 and @intItemId1 = 8
                // and the clause NOT IN (@intItemId0,@intItemId1).
                Common.DataBaseAccess.ExecutionSQL exeSql;

                exeSql = new Common.DataBaseAccess.ExecutionSQL();
                exeSql.Type = Common.DataBaseAccess.ExecutionSQL.SqlType.DELETE;

                // A null list is treated as empty, and empty entries, such as those from a doubled
                // comma, are dropped before parameters are numbered.
                string[] ids = (fileids ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                List<string> paraNames = new List<string>();
                for (int i = 0; i < ids.Length; i++)
                {
                    paraNames.Add("@intItemId" + i);
                    exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intItemId" + i, ids[i]));
                }

                string ExecuteSQL = "";
                ExecuteSQL += " DELETE FROM T_ReportLayoutDetail  ";
                ExecuteSQL += " WHERE intReportId = @intReportId ";
                ExecuteSQL += " AND   intItemId NOT IN (" + string.Join(",", paraNames) + "); ";

                exeSql.ExecuteSQL = ExecuteSQL;

                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intReportId", strRptId));

                return exeSql;
            }

            /// <summary>
            /// 帳票詳細挿入用SQL取得
            /// </summary>
            /// <param name="item"></param>
            /// <returns></returns>
            private Common.DataBaseAccess.ExecutionSQL _GetInsertReportDetailExeSql(string fileId, FileItem item)
            {
                // Builds an INSERT of one new row using the supplied fileId as intItemId; every
                // other value is taken from the item the same way as in the UPDATE builder.
                Common.DataBaseAccess.ExecutionSQL exeSql;

                exeSql = new Common.DataBaseAccess.ExecutionSQL();
                exeSql.Type = Common.DataBaseAccess.ExecutionSQL.SqlType.INSERT;

                string ExecuteSQL = "";
                ExecuteSQL += " INSERT INTO T_ReportLayoutDetail ";
                ExecuteSQL += "       (";
                ExecuteSQL += "         intReportId ";
                ExecuteSQL += "        ,intItemId ";
                ExecuteSQL += "        ,txtItemName";
                ExecuteSQL += "        ,txtReadType";
                ExecuteSQL += "        ,txtReadWhiteList";
                ExecuteSQL += "        ,txtReadBlackList";
                ExecuteSQL += "        ,intReturnEnable";
                ExecuteSQL += "        ,intX";
                ExecuteSQL += "        ,intY";
                ExecuteSQL += "        ,intWidth";
                ExecuteSQL += "        ,intHeight";
                ExecuteSQL += "        ,txtRemarks";
                ExecuteSQL += "       )";
                ExecuteSQL += " VALUES ";
                ExecuteSQL += "       (";
                ExecuteSQL += "         @intReportId ";
                ExecuteSQL += "        ,@intItemId ";
                ExecuteSQL += "        ,@txtItemName";
                ExecuteSQL += "        ,@txtReadType";
                ExecuteSQL += "        ,@txtReadWhiteList";
                ExecuteSQL += "        ,@txtReadBlackList";
                ExecuteSQL += "        ,@intReturnEnable";
                ExecuteSQL += "        ,@intX";
                ExecuteSQL += "        ,@intY";
                ExecuteSQL += "        ,@intWidth";
                ExecuteSQL += "        ,@intHeight";
                ExecuteSQL += "        ,@txtRemarks";
                ExecuteSQL += "       )";

                exeSql.ExecuteSQL = ExecuteSQL;

                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intReportId", strRptId));
                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intItemId", fileId));
                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtItemName", item.strItemName));
                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtReadType", item.strReadType));
                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtReadWhiteList", item.strWhiteList));
                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtReadBlackList", item.strBlackList));
                if (item.blnReturnEnable == true)
                {
                    exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intReturnEnable", 1));
                }
                else
                {
                    exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intReturnEnable", 0));
                }
                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intX", InkCanvas.GetLeft(item.BorderArea)));
                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intY", InkCanvas.GetTop(item.BorderArea)));
                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intWidth", item.BorderArea.Width));
                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intHeight", item.BorderArea.Height));
                exeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtRemarks", item.strRemarks));

                return exeSql;
            }
            /// <summary>
            /// One read area: its editable OCR settings, each raising change notification, plus the
            /// Border drawn for it on the canvas. The page finds the item behind a canvas element
            /// by comparing that element's reference with BorderArea.
            /// </summary>
            public class FileItem : modelbase.ViewModelBase
            {
                /// <summary>
                /// Given a new Guid in the constructor; id exposes it read-only.
                /// </summary>
                public Guid _id;
                public Guid id
                {
                    get
                    {
                        return _id;
                    }
                }
                /// <summary>
                /// Created in the constructor and kept for the item's whole life, which lets canvas
                /// elements and lstReadAreas be matched by reference.
                /// </summary>
                public Border BorderArea;

                /// <summary>
                /// Database item id as text; empty means the item has no row yet and will be
                /// inserted on the next save.
                /// </summary>
                public string strFileId = "";

                #region 項目定義

                private string _stritem = "";
                private string _strwhiteList = "";
                private string _strblackList = "";
                private string _strremarks = "";
                /// <summary>
                /// Starts null, unlike the other text fields, until a read type is assigned.
                /// </summary>
                private string _strreadType;
                private bool _blnReturnEnable = false;

                public string strItemName
                {
                    get
                    {
                        return _stritem;
                    }
                    set
                    {
                        _stritem = value;
                        this.NotifyPropertyChanged("strItemName");
                    }
                }

                public string strReadType
                {
                    get
                    {
                        return _strreadType;
                    }
                    set
                    {
                        _strreadType = value;

                        this.NotifyPropertyChanged("strReadType");

                        // A katakana, hiragana or number read type replaces strWhiteList with a
                        // fixed character set for that type; the printed-words and barcode types,
                        // and any other value, leave the current list unchanged. Callers that load
                        // stored data set strWhiteList after this, so the stored list wins.
                        switch (_strreadType)
                        {
                            case SolutionCommon.ReadType_03_PrintKatakana:
                                //カタカナ
                                this.strWhiteList = "アイウエオカキクケコサシスセソタチツテトナニヌネノハヒフヘホマミムメモヤャユュヨララリルレロワヲン";
                                break;
                            case SolutionCommon.ReadType_04_PrintHiragana:
                                //ひらがな
                                this.strWhiteList = "あいうえおかきくけこさしすせそたちつてとなにぬねのはひふへほまみむめもやゃゆゅよらりるれろわをん";
                                break;
                            case SolutionCommon.ReadType_02_PrintNumbers:
                                //数字
                                this.strWhiteList = "0123456789";
                                break;
                            case SolutionCommon.ReadType_09_Barcode:
                                //バーコード
                                break;
                        }

                    }
                }

                public string strWhiteList 
                {
                    get 
                    {
                        return _strwhiteList;
                    }
                    set 
                    {
                        _strwhiteList = value;
                        this.NotifyPropertyChanged("strWhiteList");
                    }                
                }

                public string strBlackList
                {
                    get
                    {
                        return _strblackList;
                    }
                    set
                    {
                        _strblackList = value;
                        this.NotifyPropertyChanged("strBlackList");
                    }
                }

                public string strRemarks 
                {
                    get 
                    {
                        return _strremarks;
                    }
                    set 
                    {
                        _strremarks = value;
                        this.NotifyPropertyChanged("strRemarks");
                    }                
                }

                public bool blnReturnEnable 
                {
                    get 
                    {
                        return _blnReturnEnable;
                    }
                    set 
                    {
                        _blnReturnEnable = value;
                        this.NotifyPropertyChanged("blnReturnEnable");
                    }                
                }
               
                #endregion

                /// <summary>
                /// New frames are a translucent blue fill, alpha 100 of 255 so the background image
                /// shows through, with a 2-pixel red edge, and default to 60 by 20 until
                /// RefreshData, ImportFile or the user resizes them.
                /// </summary>
                public FileItem()
                {
                    this._id = Guid.NewGuid();

                    BorderArea = new Border();
                    BorderArea.BorderBrush = new SolidColorBrush(Colors.Red);
                    BorderArea.Background = new SolidColorBrush(Color.FromArgb(100, 0, 0, 255));
                    BorderArea.BorderThickness = new Thickness(2);

                    //デフォルト値
                    this.BorderArea.Width = 60;
                    this.BorderArea.Height = 20;
                }
            }
        }
        #endregion
    }
}
