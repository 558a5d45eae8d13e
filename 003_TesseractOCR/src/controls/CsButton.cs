/*
 * Button subclass that adds PerformClick, a click raised from code. It first focuses the button,
 * then calls Invoke through the button's automation peer. The handlers run as for a user click.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
namespace TesseractOCR.controls
{
    /// <summary>
    /// ボタン：カスタムコントロール
    /// </summary>
    public class CsButton : Button
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CsButton()
        {
        }

        /// <summary>
        /// PerformClick
        /// </summary>
        public void PerformClick()
        {
            //コントロールにフォーカスを設定
            this.Focus();
            //ボタンクリックを有効にする
            ButtonAutomationPeer peer = new ButtonAutomationPeer(this);
            // The Invoke pattern of a ButtonAutomationPeer is the peer itself, so the cast is
            // expected to succeed.
            IInvokeProvider invokeProv = peer.GetPattern(PatternInterface.Invoke)
                    as IInvokeProvider;
            // ボタンオブジェクトのIInvokeProviderインターフェースのInvokeメソッドを実行
            invokeProv.Invoke();
        }
    }
}
