/*
 * Builds a screen's HTML in one StringBuilder. A subclass calls Begin, then Write for fixed markup
 * and WriteText, WriteRow or WriteDetail for data, and ends with End, which returns the whole
 * text. Data passes through HTMLUtil escaping, but Write appends its text as it is. The builder is
 * never cleared, so a second TransformText on the same instance appends a second page to the
 * first.
 */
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
        protected void WriteListText(string? value, int len) => Write(HTMLUtil.EscapeForListTable(value ?? string.Empty, len, len + "...".Length));

        /// <summary>一覧の行: 各列と、その行の詳細を表示する送信ボタン</summary>
        protected void WriteRow(string screen, string idName, string id, params (string? Text, int Length)[] cells)
        {
            Write("<tr><td>");
            WriteText(id);
            foreach (var (text, length) in cells)
            {
                Write("</td><td>");
                WriteListText(text, length);
            }
            // The id is escaped again inside the attribute value. The form posts idName back to
            // the same screen, which is how a controller such as AP_SEND_01 receives the 送信ID of
            // the row whose detail is shown.
            Write($"</td><td><form method=\"post\" action=\"{screen}\"><input type=\"hidden\" name=\"{idName}\" value=\"");
            WriteText(id);
            Write("\"><button>詳細</button></form></td></tr>\n");
        }

        /// <summary>詳細: ID、メッセージとファイル名</summary>
        protected void WriteDetail(string title, string idName, string? id, string? messages, IEnumerable<string> fileNames)
        {
            // title and idName are written unescaped, unlike id, messages and the file names.
            Write($"<h2>{title}</h2>\n<p>{idName} ");
            WriteText(id);
            Write("</p>\n<p>メッセージ ");
            WriteText(messages);
            Write("</p>\n<ul>\n");
            foreach (var fileName in fileNames)
            {
                Write("<li>");
                WriteText(fileName);
                Write("</li>\n");
            }
            Write("</ul>\n");
        }

        protected void Begin(string title)
        {
            Write($"<!DOCTYPE html>\n<html lang=\"ja\">\n<head>\n<meta charset=\"utf-8\">\n<title>{HTMLUtil.EscapeHtml(title)}</title>\n<script src=\"js/common.js\"></script>\n</head>\n<body>\n<h1>{HTMLUtil.EscapeHtml(title)}</h1>\n");
        }

        protected string End()
        {
            // showException is defined in js/common.js, which Begin loads, so End relies on Begin
            // having run first.
            Write("<script>showException();</script>\n</body>\n</html>\n");
            return GenerationEnvironment.ToString();
        }

        public abstract string TransformText();
    }
}
