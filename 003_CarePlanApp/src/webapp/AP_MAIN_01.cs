using System.CodeDom.Compiler;

namespace CarePlanApp.webapp
{
    /// <summary>
    /// ワークスペース画面
    /// </summary>
    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "17.0.0.0")]
    public class AP_MAIN_01 : Page
    {
        public override string TransformText()
        {
            Begin("ワークスペース");
            Write("<ul>\n<li><a href=\"AP_RECEIVE_01\">受信</a></li>\n<li><a href=\"AP_SEND_01\">送信</a></li>\n");
            Write("<li><a href=\"AP_SENDALL_01\">一括送信</a></li>\n<li><a href=\"AP_SENDALL_02\">一括送信編集</a></li>\n</ul>\n");
            Write("<p><button onclick=\"nativeAPI.個人ユーザログアウト(); location.href = '/';\">ログアウト</button></p>\n");
            return End();
        }
    }
}
