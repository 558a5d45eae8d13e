/*
 * A settings page that edits one stored option, the maximum read count, kept as text in
 * M_OCROption. The constructor has the ViewModel read every option row and keep the value whose
 * intId equals SolutionCommon.OptionId_MaxExecuteOcr, then binds it through DataContext. The host
 * window's F9 validates the text and has Update write it back to that row; F12 closes the window.
 */
#region using命令の宣言
using Common;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using TesseractOCR.controls;
#endregion
   
namespace TesseractOCR
{

    /// <summary>
    /// pg90_0100_Opt.xaml の相互作用ロジック
    /// </summary>
    public partial class pg90_0100_Opt : CsPage
    {

        #region ViewModel

        public class ViewModel : modelbase.ViewModelBase
        {

            #region 変数宣言

            public SolutionCommon.WindowMode Mode;          // ウィンドウモード(INS/UPD)

            private string _strMaxReadItemCount = "";          // 最大読取件数

            #endregion 


            #region プロパティの宣言

            /// <summary>
            /// 最大読取件数
            /// </summary>
            public string strMaxReadItemCount
            {
                get
                {
                    return _strMaxReadItemCount;
                }
                // No change notification is raised, so the value must be loaded before DataContext
                // is assigned for the bound control to show it. The constructor keeps that order.
                set
                {
                    _strMaxReadItemCount = value;
                }
            }

            #endregion    


            #region それ以外のメソッド

            /// <summary>
            /// 設定値読込
            /// </summary>
            public void SetData()
            {

                //処理定義
                DataBaseAccess clsAccess = new DataBaseAccess(Common.SolutionCommon.DbFilePath);
                #region SQL文


                var List = new List<DataBaseAccess.ExecutionSQL>();
                DataBaseAccess.ExecutionSQL ExecutionSQL = new DataBaseAccess.ExecutionSQL();

                ExecutionSQL.Type = DataBaseAccess.ExecutionSQL.SqlType.SELECT;
                var SQL = "";

                //SQL文(SELECT)
                SQL += " SELECT  ";
                SQL += "        intId ";
                SQL += "       ,txtItemName ";
                SQL += " 	   ,txtValue ";
                SQL += " 	   ,txtRemarks ";
                SQL += " FROM M_OCROption ";

                ExecutionSQL.ExecuteSQL = SQL;
                ExecutionSQL.TableName = "Dt";
                List.Add(ExecutionSQL);


                #endregion

                DataSet ds = clsAccess.GetDatas(List);
                // Rows with any other intId are ignored. If none matches, the property stays the
                // empty string and the input starts empty.
                foreach (DataRow row in ds.Tables[ExecutionSQL.TableName].Rows)
                {
                    //最大読取件数
                    if ( (int)row["intId"] == SolutionCommon.OptionId_MaxExecuteOcr)
                    {
                        strMaxReadItemCount = (string)row["txtValue"];
                        continue;
                    }

                }
            }

            /// <summary>
            /// 更新処理
            /// </summary>
            /// <returns></returns>
            public bool Update()
            {
                DataBaseAccess clsAccess = new DataBaseAccess(Common.SolutionCommon.DbFilePath);
                List<DataBaseAccess.ExecutionSQL> ListEx = new List<DataBaseAccess.ExecutionSQL>();

                // Only this one option is written back, and it is saved as the text entered, not
                // as the parsed number.
                ListEx.Add(_GetUpdateExeSql(SolutionCommon.OptionId_MaxExecuteOcr, strMaxReadItemCount));

                clsAccess.ExecuteSQL_InsUpdDel(ListEx);

                // The result does not depend on how many rows the UPDATE touched.
                return true;
            }

            #region SQL作成関数


            /// <summary>
            /// 更新用SQL作成関数
            /// </summary>
            /// <param name="id"></param>
            /// <param name="strValue"></param>
            /// <returns></returns>
            private DataBaseAccess.ExecutionSQL _GetUpdateExeSql(int id, string strValue)
            {
                DataBaseAccess.ExecutionSQL ExecutionSQL = new DataBaseAccess.ExecutionSQL();
                ExecutionSQL.Type = DataBaseAccess.ExecutionSQL.SqlType.UPDATE;

                var SQL = "";

                SQL += " UPDATE  M_OCROption   ";
                SQL += " SET  ";
                SQL += "     txtValue = @txtValue ";
                // Only the row with the given intId changes.
                SQL += " WHERE intId = @intId ";

                ExecutionSQL.ExecuteSQL = SQL;
                ExecutionSQL.Parameters.Add(new DataBaseAccess.SQLPara("@intId", id));
                ExecutionSQL.Parameters.Add(new DataBaseAccess.SQLPara("@txtValue", strValue));

                return ExecutionSQL;
            }




            #endregion

            #endregion
        }
        #endregion ViewModel

        public ViewModel ThisViewModel = new ViewModel();

        #region 初期処理

        /// <summary>
        /// コンストラクタ
        /// </Summary>
        public pg90_0100_Opt()
        {
            InitializeComponent();

            //データ読込
            ThisViewModel.SetData();

            this.DataContext = ThisViewModel;

            SetEvents();

        }



        /// <summary>
        /// イベント宣言の一括処理関数
        /// </summary>
        private void SetEvents()
        {
            // The host buttons are wired on Loaded, following the same pattern as the job page.
            this.Loaded += pg90_0100_Opt_Loaded_SetEventsToBaseWindow;

        }


        
        #endregion




        #region コントロールイベント
        
        private void pg90_0100_Opt_Loaded_SetEventsToBaseWindow(object sender, RoutedEventArgs e)
        {


            // basewindowのボタンF9にイベントを設定
            BaseWindow.btnF9.Content = "保存";
            // Only F9 and F12 get captions and handlers on this page.
            BaseWindow.btnF9.Click += F9Button_Click;

            // basewindowのボタンF12にイベントを設定
            BaseWindow.btnF12.Content = "終了";
            BaseWindow.btnF12.Click += F12Button_Click;

        }


        /// <summary>
        /// F9ボタン押下時のイベント
        /// </summary>
        private void F9Button_Click(object sender, RoutedEventArgs e)
        {

            // The checks run in order: empty, then not an integer, then not positive. For example,
            // "" stops at the first; "abc" or "99999999999", which is beyond int range, stops at
            // the second; "0" or "-3" stops at the third; and "5" is saved.
            if (ThisViewModel.strMaxReadItemCount == "")
            {
                ProjectCommon.ShowMessage(BaseWindow, "最大読取件数を入力してください。");
                return;
            }
            int iMaxCnt=0;
            // int.TryParse with default styles accepts surrounding spaces, so " 5" passes, and the
            // original text with its spaces is what gets stored.
            if (!int.TryParse(ThisViewModel.strMaxReadItemCount, out iMaxCnt))
            {
                ProjectCommon.ShowMessage(BaseWindow, "最大読取件数は数値で入力してください。");
                return;
            }
            if (iMaxCnt <= 0)
            {
                ProjectCommon.ShowMessage(BaseWindow, "最大読取件数は1以上の値を設定してください。");
                return;
            }

            // Update always returns true, so this message follows every save that passes
            // validation.
            if (ThisViewModel.Update())
            {
                ProjectCommon.ShowMessage(BaseWindow, "更新しました。");
            }
        }

        /// <summary>
        /// F12ボタン(FinishButton)押下時のイベント
        /// </summary>
        private void F12Button_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window without checking for unsaved input.
            BaseWindow.Close();

        }

        
        #endregion
    }
}
