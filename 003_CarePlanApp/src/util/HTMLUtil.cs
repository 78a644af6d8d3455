/*
 * Formats text for HTML pages: it encodes text for HTML content or attributes, builds escaped
 * script string literals, shortens text with "...", wraps lines or removes line breaks, and
 * formats file names and service labels. The width-based methods (both Ellipsis overloads,
 * SimpleEllipsisHalfWidthLength and SplitLineByHalfWidthLength) count a character as 1 unit if it
 * is ASCII up to '~', a half-width katakana form (U+FF61 to U+FF9F) or a control character, and as
 * 2 otherwise. The methods keep no shared state. The scanning methods pin their input with fixed
 * and walk it with char pointers, so the project must allow unsafe code. EscapeForListTable chains
 * RemoveLineBreak, SimpleEllipsis, SplitLineByLength and EscapeHtml in that order.
 */
using System;
using System.IO;
using System.Security;
using System.Text;
using System.Web;

namespace CarePlanApp.util
{
    /// <summary>
    /// Provides utility methods for HTML string manipulation and escaping.
    /// </summary>
    public static class HTMLUtil
    {
        /// <summary>
        /// HMTLエスケープします。改行を&lt;br/&gt;に変換します。
        /// </summary>
        /// <param name="html">HTML</param>
        /// <returns>エスケープした文字列</returns>
        public static string EscapeHtml(string html)
        {
            // Null and empty input both give an empty string, never null.
            if (string.IsNullOrEmpty(html))
                return string.Empty;

            // &lt;br/&gt;は後でエスケープされないように退避する
            StringBuilder sb = new StringBuilder();
            unsafe
            {
                fixed (char* p = html)
                {
                    char* ptr = p;
                    char* data_st = ptr;
                    char* data_end = ptr + html.Length;
                    // A '\n', or a '\r' directly followed by '\n', ends a segment, while a lone
                    // '\r' stays in the text and is encoded with it. Each segment is encoded
                    // separately, so "a<b\r\nc" gives "a&lt;b<br/>c".
                    while (ptr != data_end)
                    {
                        char ch = *ptr;
                        if (ch == '\n' ||
                            (ch == '\r' && ptr + 1 < data_end && ptr[1] == '\n'))
                        {
                            if (ptr != data_st)
                                sb.Append(HttpUtility.HtmlEncode(new string(data_st, 0, (int)(ptr - data_st))));

                            sb.Append("<br/>");
                            // A \r\n pair is consumed as one break, so it yields a single <br/>.
                            if (ch == '\r')
                                ptr += 2;
                            else
                                ptr++;
                            data_st = ptr;
                        }
                        else
                        {
                            ptr++;
                        }
                    }
                    // Text after the last break is encoded here. When the input ends with a break,
                    // nothing is pending and nothing more is appended.
                    if (ptr != data_st)
                    {
                        // An empty builder at this point means no break was found, so the whole
                        // input is encoded in one call.
                        if (sb.Length == 0)
                            return HttpUtility.HtmlEncode(html);
                        sb.Append(HttpUtility.HtmlEncode(new string(data_st, 0, (int)(ptr - data_st))));
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// HMTL属性エスケープします。
        /// </summary>
        /// <param name="attr">属性</param>
        /// <returns>エスケープした文字列</returns>
        public static string EscapeAttribute(string attr)
        {
            if (string.IsNullOrEmpty(attr))
                return string.Empty;
            // SecurityElement.Escape replaces &, <, >, double quote and apostrophe with XML
            // entities.
            return SecurityElement.Escape(attr);
        }

        public static string ToScriptString(string str)
        {
            // A null string becomes the script literal null, not an empty string. Any other value
            // becomes a double-quoted literal: the input a"b yields "a\"b" with the outer quotes
            // included.
            if (str == null)
                return "null";
            return EscapeScriptString(str, '\"');
        }

        /// <summary>
        /// An encloserChar of '\0' means no enclosing character; any other value is written before
        /// and after the escaped text. Unlike ToScriptString, null yields an empty string here.
        /// </summary>
        public static string EscapeScriptString(string str, char encloserChar = '\0')
        {
            if (str == null)
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            if (encloserChar != '\0')
                sb.Append(encloserChar);
            unsafe
            {
                fixed (char* p = str)
                {
                    char* ptr = p;
                    char* end = ptr + str.Length;
                    while (ptr != end)
                    {
                        char ch = *ptr++;
                        // Backspace, tab, vertical tab, newline, carriage return, form feed, NUL,
                        // both quote kinds and the backslash become backslash escapes, whichever
                        // enclosing character is used. Every other character is copied unchanged.
                        switch (ch)
                        {
                            case '\b':
                                sb.Append("\\b");
                                break;
                            case '\t':
                                sb.Append("\\t");
                                break;
                            case '\v':
                                sb.Append("\\v");
                                break;
                            case '\n':
                                sb.Append("\\n");
                                break;
                            case '\r':
                                sb.Append("\\r");
                                break;
                            case '\f':
                                sb.Append("\\f");
                                break;
                            case '\'':
                                sb.Append("\\\'");
                                break;
                            case '\"':
                                sb.Append("\\\"");
                                break;
                            case '\\':
                                sb.Append("\\\\");
                                break;
                            case '\0':
                                sb.Append("\\0");
                                break;
                            default:
                                sb.Append(ch);
                                break;
                        }
                    }
                }
            }
            if (encloserChar != '\0')
                sb.Append(encloserChar);
            return sb.ToString();
        }

        /// <summary>
        /// 第2引数の長さで省略する
        /// 半角文字は1,全角文字は2と数える
        /// </summary>
        /// <param name="str"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static string Ellipsis(string str, int len)
        {
            if (string.IsNullOrEmpty(str))
                return string.Empty;

            unsafe
            {
                fixed (char* p = str)
                {
                    char* ptr = p;
                    char* end = ptr + str.Length;
                    char* ellipsis_end = null;
                    int ellipsis_total_length = 0;
                    // Three width units are reserved for the "..." suffix, so the kept head must
                    // fit in len - 3.
                    int ellipsis_end_length = len - 3;
                    while (ptr != end)
                    {
                        char ch = *ptr;
                        // 1 unit for ASCII, half-width katakana and control characters, 2 for
                        // anything else; the other width-based methods repeat this test.
                        if (ch <= '~' || (0xff61 <= ch && ch <= 0xff9f) || char.IsControl(ch))
                        {
                            ellipsis_total_length++;
                        }
                        else
                        {
                            ellipsis_total_length += 2;
                        }
                        // The first time the running width reaches len - 3, the last kept
                        // character is fixed. It is the current character if the width lands
                        // exactly, and otherwise the one before, because the current one is a
                        // 2-wide character that overshoots. The first character is always kept,
                        // even when len is 3 or less.
                        if (ellipsis_end == null && ellipsis_total_length >= ellipsis_end_length)
                        {
                            ellipsis_end = ellipsis_total_length == ellipsis_end_length || ptr == p ? ptr : ptr - 1;
                        }
                        // Passing len means the string does not fit, and stopping before the end
                        // is what signals truncation below.
                        if (ellipsis_total_length > len)
                            break;
                        ptr++;
                    }
                    // With len 6, "abcdefgh" reaches width 3 at 'c' and passes 6 at 'g', giving
                    // "abc...". With len 5, "aあいう" jumps from 1 to 3 at 'あ', so only "a" is kept,
                    // giving "a...". A string whose whole width is at most len is returned as is.
                    if (ptr != end && ellipsis_end != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(p, (int)(ellipsis_end - p) + 1).Append("...");
                        return sb.ToString();
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// 第2引数の長さで省略する
        /// 半角文字は1,全角文字は2と数える
        /// 第3引数の長さで末尾を残す
        /// </summary>
        /// <param name="str"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static string Ellipsis(string str, int len, int end_len)
        {
            if (string.IsNullOrEmpty(str))
                return string.Empty;

            unsafe
            {
                fixed (char* p = str)
                {
                    // The first pass walks backward from the last character to measure a tail of
                    // end_len width units. It stops before the first character, which is left to
                    // the head.
                    char* ptr = p + str.Length - 1;
                    char* end_str = ptr;
                    int end_len_len = 0;
                    while (ptr > p)
                    {
                        char ch = *ptr;
                        int plus_end;
                        if (ch <= '~' || (0xff61 <= ch && ch <= 0xff9f) || char.IsControl(ch))
                        {
                            plus_end = 1;
                            end_len_len++;
                        }
                        else
                        {
                            plus_end = 2;
                            end_len_len += 2;
                        }
                        // If the tail width lands exactly on end_len, the tail starts here. If a
                        // 2-wide character overshoots, it is left out: the tail starts just after
                        // it and its width is taken back off end_len_len.
                        if (end_len_len >= end_len)
                        {
                            if (end_len_len == end_len)
                            {
                                end_str = ptr;
                            }
                            else
                            {
                                end_str = ptr + 1;
                                end_len_len -= plus_end;
                            }
                            break;
                        }
                        ptr--;
                    }

                    char* ellipsis_end = null;
                    int ellipsis_total_length = 0;
                    // The head gets what remains of len after the tail, minus three units for
                    // "...". The second pass then works like the two-argument Ellipsis but stops
                    // where the tail starts.
                    int ellipsis_st_length = len - end_len_len;
                    int ellipsis_end_length = ellipsis_st_length - 3;
                    ptr = p;
                    while (ptr != end_str)
                    {
                        char ch = *ptr;
                        if (ch <= '~' || (0xff61 <= ch && ch <= 0xff9f) || char.IsControl(ch))
                        {
                            ellipsis_total_length++;
                        }
                        else
                        {
                            ellipsis_total_length += 2;
                        }
                        if (ellipsis_end == null && ellipsis_total_length >= ellipsis_end_length)
                        {
                            ellipsis_end = ellipsis_total_length == ellipsis_end_length || ptr == p ? ptr : ptr - 1;
                        }
                        if (ellipsis_total_length > ellipsis_st_length)
                            break;
                        ptr++;
                    }
                    if (ptr != end_str && ellipsis_end != null)
                    {
                        // The result is built only if the tail width, plus the character offset of
                        // the last kept head character, plus three, stays within len. Otherwise,
                        // as when the head did not overflow, the input is returned unchanged. For
                        // example, "abcdefghij" with len 8 and end_len 2 gives tail "ij", head
                        // budget 6 and head "abc". The check is 2 + 2 + 3 = 7, and the result is
                        // "abc...ij".
                        if ((end_len_len + (int)(ellipsis_end - p) + 3) <= len)
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append(p, (int)(ellipsis_end - p) + 1).Append("...");
                            sb.Append(end_str, str.Length - (int)(end_str - p));
                            return sb.ToString();
                        }
                    }
                }
            }
            return str;
        }

        public static string SimpleEllipsis(string str, int len)
        {
            if (string.IsNullOrEmpty(str))
                return string.Empty;

            // Counts characters, not width, and adds the "..." beyond len, so "abcdef" with len 4
            // gives "abcd...". A negative len makes Substring throw on any non-empty input.
            if (str.Length > len)
                return str.Substring(0, len) + "...";

            return str;
        }

        public static string SimpleEllipsisHalfWidthLength(string str, int len)
        {
            if (string.IsNullOrEmpty(str))
                return string.Empty;

            unsafe
            {
                fixed (char* p = str)
                {
                    char* ptr = p;
                    char* end_ptr = ptr + str.Length;
                    char* ellipsis_end = null;
                    int ellipsis_total_length = 0;
                    while (ptr != end_ptr)
                    {
                        char ch = *ptr;
                        if (ch <= '~' || (0xff61 <= ch && ch <= 0xff9f) || char.IsControl(ch))
                        {
                            ellipsis_total_length++;
                        }
                        else
                        {
                            ellipsis_total_length += 2;
                        }
                        // Same scan as the two-argument Ellipsis, but the head may use the full
                        // len width and "..." is appended beyond it, so "abcdefgh" with len 5
                        // gives "abcde...".
                        if (ellipsis_end == null && ellipsis_total_length >= len)
                        {
                            ellipsis_end = ellipsis_total_length == len || ptr == p ? ptr : ptr - 1;
                        }
                        if (ellipsis_total_length > len)
                            break;
                        ptr++;
                    }
                    if (ptr != end_ptr && ellipsis_end != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(p, (int)(ellipsis_end - p) + 1).Append("...");
                        return sb.ToString();
                    }
                }
            }
            return str;
        }

        public static string SplitLineByHalfWidthLength(string str, int perLineLength)
        {
            if (string.IsNullOrEmpty(str))
                return string.Empty;

            // Stays null until the first line is wrapped. If no line ever passes perLineLength,
            // the input is returned unchanged.
            StringBuilder sb = null;
            unsafe
            {
                fixed (char* p = str)
                {
                    char* ptr = p;
                    char* end_ptr = p + str.Length;
                    char* curr_ptr = ptr;
                    char* ellipsis_end = null;
                    int ellipsis_total_length = 0;
                    while (ptr != end_ptr)
                    {
                        char ch = *ptr;

                        if (ch <= '~' || (0xff61 <= ch && ch <= 0xff9f) || char.IsControl(ch))
                        {
                            // An existing \n or \r\n is skipped and restarts the width count. The
                            // break itself stays in the output, because curr_ptr does not move and
                            // the break is copied out with the next chunk.
                            if (ch == '\n' ||
                                (ch == '\r' && ptr + 1 < end_ptr && ptr[1] == '\n'))
                            {
                                ellipsis_total_length = 0;
                                if (ch == '\r')
                                    ptr++;
                                ptr++;
                                continue;
                            }

                            ellipsis_total_length++;
                        }
                        else
                        {
                            ellipsis_total_length += 2;
                        }

                        if (ellipsis_total_length >= perLineLength)
                        {
                            // ellipsis_end marks one past the last character of the current line.
                            // It falls after the current character when the width lands exactly on
                            // perLineLength, or when a single character at the line start is
                            // already too wide. It falls before the current character when a
                            // 2-wide character overshoots.
                            ellipsis_end = ellipsis_total_length == perLineLength || ptr == curr_ptr ? ptr + 1 : ptr;
                        }

                        // A line is written only when a character pushes the width past
                        // perLineLength. The first write creates the builder, and later ones are
                        // preceded by '\n'.
                        if (ellipsis_total_length > perLineLength)
                        {
                            if (curr_ptr == p)
                                sb = new StringBuilder();
                            else
                                sb.Append('\n');
                            sb.Append(curr_ptr, (int)(ellipsis_end - curr_ptr));
                            ellipsis_total_length = 0;
                            // Scanning restarts at the first character of the new line, and the
                            // decrement cancels the ptr++ below. Since ellipsis_end is always past
                            // curr_ptr, every write moves forward. For example, "ab\ncdefg" with
                            // width 3 gives "ab\ncde\nfg".
                            ptr = curr_ptr = ellipsis_end;
                            ptr--;
                        }
                        ptr++;
                    }
                    // The remainder after the last wrap is appended. When curr_ptr is still p, no
                    // wrap happened and sb is null, so this step is skipped.
                    if (curr_ptr != end_ptr && curr_ptr != p)
                    {
                        sb.Append('\n');
                        sb.Append(curr_ptr, (int)(end_ptr - curr_ptr));
                    }
                }
            }

            if (sb != null)
                return sb.ToString();
            else
                return str;
        }

        public static string SplitLineByLength(string str, int perLineLength)
        {
            if (string.IsNullOrEmpty(str))
                return string.Empty;

            if (str.Length <= perLineLength)
                return str;
            StringBuilder sb = new StringBuilder();
            // Cuts every perLineLength characters, ignoring width and existing breaks, and joins
            // the pieces with Environment.NewLine: "abcdefg" with 3 gives "abc", "def" and "g" on
            // three lines. perLineLength must be positive, because a zero step never advances st.
            for (int st = 0; st < str.Length; st += perLineLength)
            {
                if (sb.Length > 0)
                    sb.AppendLine();
                sb.Append(str, st, Math.Min(perLineLength, str.Length - st));
            }
            return sb.ToString();
        }

        public static string RemoveLineBreak(string str)
        {
            if (string.IsNullOrEmpty(str))
                return string.Empty;

            StringBuilder sb = null;
            unsafe
            {
                fixed (char* p = str)
                {
                    char* ptr = p;
                    char* curr_ptr = ptr;
                    char* end_ptr = ptr + str.Length;
                    while (ptr != end_ptr)
                    {
                        char ch = *ptr;

                        // \n and \r\n are dropped, while a lone \r is kept. For \r\n, ptr is
                        // advanced an extra step so curr_ptr resumes after the \n: "a\r\nb" gives
                        // "ab".
                        if (ch == '\n' || (ch == '\r' && ptr + 1 < end_ptr && ptr[1] == '\n'))
                        {
                            // curr_ptr equals p only before the first break is handled, so the
                            // builder is created once. Input without breaks is returned unchanged.
                            if (curr_ptr == p)
                            {
                                sb = new StringBuilder();
                            }
                            sb.Append(curr_ptr, (int)(ptr - curr_ptr));
                            curr_ptr = ptr + 1;
                            if (ch == '\r')
                                curr_ptr = ++ptr + 1;
                        }
                        ptr++;
                    }
                    // Text after the last break is appended; nothing remains when the input ends
                    // with a break.
                    if (curr_ptr != ptr && sb != null)
                    {
                        sb.Append(curr_ptr, (int)(ptr - curr_ptr));
                    }
                }
            }
            if (sb != null)
                return sb.ToString();
            else
                return str;
        }

        public static string EscapeForListTable(string str, int len, int perLineLength, bool removeLineBreak = true)
        {
            // Null is treated as empty. The length limit and the line length count characters, not
            // width; the lines are joined with <br/> and the text between them is HTML-encoded.
            str = str ?? string.Empty;
            if (removeLineBreak)
                str = RemoveLineBreak(str);
            // Encoding runs last, so the cut and the split count raw characters and never cut
            // through an entity such as &amp;. The NewLine breaks that SplitLineByLength inserts
            // (\n or \r\n) are then turned into <br/> by EscapeHtml. For example, "abcdefg" with
            // len 5 and line length 4 becomes "abcde...", then "abcd" and "e..." on two lines,
            // then "abcd<br/>e...".
            return EscapeHtml(SplitLineByLength(SimpleEllipsis(str, len), perLineLength));
        }

        public static string EllipsisForFileName(string filename, int filenameLength)
        {
            if (string.IsNullOrEmpty(filename))
                return string.Empty;

            // Any directory part is dropped. Only the name before the extension is shortened, by
            // character count.
            string filenameNoExt = Path.GetFileNameWithoutExtension(filename);
            string ellipsisedFileName = SimpleEllipsis(filenameNoExt, filenameLength);
            string extension = Path.GetExtension(filename);
            if (!string.IsNullOrEmpty(extension))
            {
                // When the name was cut, the extension loses its dot, so "report_final.pdf" with
                // length 6 gives "report...pdf". An uncut name keeps ".pdf".
                if (ellipsisedFileName != filenameNoExt)
                {
                    extension = extension.Substring(1, extension.Length - 1);
                }
            }
            return ellipsisedFileName + extension;
        }

        public static string EscapeEllipsisMiddleForFileName(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                return string.Empty;

            string filenameNoExt = Path.GetFileNameWithoutExtension(filename);

            string extension = Path.GetExtension(filename);
            if (!string.IsNullOrEmpty(extension))
            {
                // The dot moves from the extension to the end of the name span, so "report.pdf"
                // renders as <span>report.</span><span>pdf</span> inside the div. The move is
                // skipped when the extension text equals the name without extension.
                if (extension != filenameNoExt)
                {
                    filenameNoExt = filenameNoExt.ToString() + (extension[0]);
                    extension = extension.Substring(1, extension.Length - 1);
                }
            }

            // The name part goes through EscapeHtml and the extension through EscapeAttribute, so
            // both are entity-encoded before being placed in the markup.
            return $"<div class=\"ellipsis-filename\"><span>{EscapeHtml(filenameNoExt)}</span><span>{EscapeAttribute(extension)}</span></div>";
        }

        public static string FormatService(string サービスコード, string サービス名称)
        {
            // A blank サービスコード gives an empty string. A blank サービス名称 is replaced by "不明", so code
            // "A1" with no name gives "A1: 不明".
            if (string.IsNullOrWhiteSpace(サービスコード))
                return string.Empty;

            if (string.IsNullOrWhiteSpace(サービス名称))
                サービス名称 = "不明";

            return サービスコード + ": " + サービス名称;
        }
    }
}
