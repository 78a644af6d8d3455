using System.CodeDom.Compiler;

namespace CarePlanApp.webapp
{
    /// <summary>
    /// 一括送信画面
    /// </summary>
    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "17.0.0.0")]
    public class AP_SENDALL_01 : Page
    {
        public override string TransformText()
        {
            Begin("一括送信");
            Write("<p>送信する下書きと添付ファイルを選んでください。</p>\n");
            return End();
        }
    }
}
