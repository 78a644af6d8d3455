using System.CodeDom.Compiler;
using CarePlanApp.model;

namespace CarePlanApp.webapp
{
    /// <summary>
    /// 送信画面
    /// </summary>
    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "17.0.0.0")]
    public class AP_SEND_01 : Page
    {
        public List<SendDataInfo>? SendDataInfoList { get; set; }

        public SendDataInfo? SendDataInfo { get; set; }

        public override string TransformText()
        {
            Begin("送信");
            if (SendDataInfoList == null)
            {
                Write("<p>送信データを表示できません。</p>\n");
                return End();
            }
            Write("<table>\n<tr><th>送信ID</th><th>送信日時</th><th>送信先事業所</th><th>ファイル</th></tr>\n");
            foreach (var data in SendDataInfoList)
            {
                Write("<tr><td>");
                WriteText(data.DRAFT_ID);
                Write("</td><td>");
                WriteText(data.SEND_DATE?.ToString("yyyy/MM/dd HH:mm"));
                Write("</td><td>");
                WriteListText(data.SEND_TO_OFFICE_ID + " " + data.SEND_TO_OFFICE_NAME, 40);
                Write("</td><td>");
                WriteListText(string.Join(", ", data.SendDataItemInfoList.Select(item => item.FILE_NAME)), 60);
                Write("</td><td><form method=\"post\" action=\"AP_SEND_01\"><input type=\"hidden\" name=\"送信ID\" value=\"");
                WriteText(data.DRAFT_ID);
                Write("\"><button>詳細</button></form></td></tr>\n");
            }
            Write("</table>\n");
            if (SendDataInfo != null)
            {
                Write("<h2>送信詳細</h2>\n<p>送信ID ");
                WriteText(SendDataInfo.DRAFT_ID);
                Write("</p>\n<p>メッセージ ");
                WriteText(SendDataInfo.MESSAGES);
                Write("</p>\n<ul>\n");
                foreach (var item in SendDataInfo.SendDataItemInfoList)
                {
                    Write("<li>");
                    WriteText(item.FILE_NAME);
                    Write("</li>\n");
                }
                Write("</ul>\n");
            }
            return End();
        }
    }
}
