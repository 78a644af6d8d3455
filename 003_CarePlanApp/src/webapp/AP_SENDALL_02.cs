using System.CodeDom.Compiler;

namespace CarePlanApp.webapp
{
    /// <summary>
    /// 一括送信編集画面
    /// </summary>
    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "17.0.0.0")]
    public class AP_SENDALL_02 : Page
    {
        public override string TransformText()
        {
            Begin("一括送信編集");
            Write("<p>一括送信するファイルを登録してください。</p>\n");
            return End();
        }
    }
}
