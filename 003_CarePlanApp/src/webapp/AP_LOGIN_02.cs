using System.CodeDom.Compiler;

namespace CarePlanApp.webapp
{
    /// <summary>
    /// ログイン画面
    /// </summary>
    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "17.0.0.0")]
    public class AP_LOGIN_02 : Page
    {
        public override string TransformText()
        {
            Begin("ログイン");
            Write("<form onsubmit=\"login(this.id.value, this.password.value); return false;\">\n");
            Write("<p>個人ユーザID <input name=\"id\"></p>\n<p>パスワード <input name=\"password\" type=\"password\"></p>\n");
            Write("<p><button type=\"submit\">ログイン</button></p>\n</form>\n");
            return End();
        }
    }
}
