using System.CodeDom.Compiler;

namespace CarePlanApp.webapp
{
    /// <summary>
    /// APIビューの画面 (ローカルAPIの要求を RequestDispatcher / B0059 から受けるスクリプト)
    /// </summary>
    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "17.0.0.0")]
    public class API : Page
    {
        public override string TransformText()
        {
            Begin("API");
            Write("<script src=\"js/api.js\"></script>\n");
            return End();
        }
    }
}
