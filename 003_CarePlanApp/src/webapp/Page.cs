using System.CodeDom.Compiler;
using System.Text;
using CarePlanApp.util;

namespace CarePlanApp.webapp
{
    /// <summary>
    /// 画面テンプレートの共通部分 (TransformText で HTML を返す)
    /// </summary>
    public abstract class Page
    {
        protected StringBuilder GenerationEnvironment { get; } = new();

        protected void Write(string html) => GenerationEnvironment.Append(html);

        /// <summary>HTMLエスケープして書き出す</summary>
        protected void WriteText(object? value) => GenerationEnvironment.Append(HTMLUtil.EscapeHtml(value?.ToString() ?? string.Empty));

        /// <summary>一覧表示用に省略・エスケープして書き出す</summary>
        protected void WriteListText(string? value, int len) => WriteText(HTMLUtil.EscapeForListTable(value ?? string.Empty, len, len));

        protected void Begin(string title)
        {
            Write($"<!DOCTYPE html>\n<html lang=\"ja\">\n<head>\n<meta charset=\"utf-8\">\n<title>{HTMLUtil.EscapeHtml(title)}</title>\n<script src=\"js/common.js\"></script>\n</head>\n<body>\n<h1>{HTMLUtil.EscapeHtml(title)}</h1>\n");
        }

        protected string End()
        {
            Write("<script>showException();</script>\n</body>\n</html>\n");
            return GenerationEnvironment.ToString();
        }

        public abstract string TransformText();
    }
}
