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
                WriteRow("AP_SEND_01", "送信ID", data.DRAFT_ID,
                    (data.SEND_DATE?.ToString("yyyy/MM/dd HH:mm"), 20),
                    (data.SEND_TO_OFFICE_ID + " " + data.SEND_TO_OFFICE_NAME, 40),
                    (string.Join(", ", data.SendDataItemInfoList.Select(item => item.FILE_NAME)), 60));
            }
            Write("</table>\n");
            if (SendDataInfo != null)
            {
                WriteDetail("送信詳細", "送信ID", SendDataInfo.DRAFT_ID, SendDataInfo.MESSAGES, SendDataInfo.SendDataItemInfoList.Select(item => item.FILE_NAME));
            }
            return End();
        }
    }
}
