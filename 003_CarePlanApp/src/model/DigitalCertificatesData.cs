/*
 * Holds an office number and certificate fields, defaulting to "-" or decision code "2".
 */
namespace model;

public record DigitalCertificatesData
{
    public string OFFICE_NUMBER { get; set; } = "-";
     /* 証明書有効期間（開始日） */
    public string EFFECTIVE_DATE { get; set; } = "-";
     /* 証明書有効期間_決定区分（1:決定、2:仮決定）*/
    public string EFFECTIVE_DATE_DECISION_CD { get; set; } = "2";
}
