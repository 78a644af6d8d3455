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
                WriteRow("AP_RECEIVE_01", "受信ID", data.RECEIVE_ID,
                    (data.RECEIVE_DATE.ToString("yyyy/MM/dd HH:mm"), 20),
                    (data.SEND_FROM_OFFICE_ID + " " + data.SEND_FROM_OFFICE_NAME, 40),
                    (string.Join(", ", data.ReceiveItemDataInfoList.Select(item => item.FILE_NAME)), 60),
                    (data.OPEN_FLAG == 1 ? "済" : "未", 1));
            }
            Write("</table>\n");
            if (ReceiveDataInfo != null)
            {
                WriteDetail("受信詳細", "受信ID", ReceiveDataInfo.RECEIVE_ID, ReceiveDataInfo.MESSAGES, ReceiveDataInfo.ReceiveItemDataInfoList.Select(item => item.FILE_NAME));
            }
            return End();
        }
    }
}
