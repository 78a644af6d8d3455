using System.CodeDom.Compiler;
using CarePlanApp.model;

namespace CarePlanApp.webapp
{
    /// <summary>
    /// 受信画面
    /// </summary>
    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "17.0.0.0")]
    public class AP_RECEIVE_01 : Page
    {
        public List<ReceiveDataInfo>? ReceiveDataInfoList { get; set; }

        public ReceiveDataInfo? ReceiveDataInfo { get; set; }

        public override string TransformText()
        {
            Begin("受信");
            if (ReceiveDataInfoList == null)
            {
                Write("<p>受信データを表示できません。</p>\n");
                return End();
            }
            Write("<table>\n<tr><th>受信ID</th><th>受信日時</th><th>送信元事業所</th><th>ファイル</th><th>開封</th></tr>\n");
            foreach (var data in ReceiveDataInfoList)
            {
                Write("<tr><td>");
                WriteText(data.RECEIVE_ID);
                Write("</td><td>");
                WriteText(data.RECEIVE_DATE.ToString("yyyy/MM/dd HH:mm"));
                Write("</td><td>");
                WriteListText(data.SEND_FROM_OFFICE_ID + " " + data.SEND_FROM_OFFICE_NAME, 40);
                Write("</td><td>");
                WriteListText(string.Join(", ", data.ReceiveItemDataInfoList.Select(item => item.FILE_NAME)), 60);
                Write("</td><td>");
                Write(data.OPEN_FLAG == 1 ? "済" : "未");
                Write("</td><td><form method=\"post\" action=\"AP_RECEIVE_01\"><input type=\"hidden\" name=\"受信ID\" value=\"");
                WriteText(data.RECEIVE_ID);
                Write("\"><button>詳細</button></form></td></tr>\n");
            }
            Write("</table>\n");
            if (ReceiveDataInfo != null)
            {
                Write("<h2>受信詳細</h2>\n<p>受信ID ");
                WriteText(ReceiveDataInfo.RECEIVE_ID);
                Write("</p>\n<p>メッセージ ");
                WriteText(ReceiveDataInfo.MESSAGES);
                Write("</p>\n<ul>\n");
                foreach (var item in ReceiveDataInfo.ReceiveItemDataInfoList)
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
