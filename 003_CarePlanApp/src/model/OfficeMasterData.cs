/*
 * Holds one office's number and name, both nullable strings.
 */
namespace CarePlanApp.model;

// ファイルから読み取った一行のデータ
class OfficeMasterData
{
    public string? office_number {get;set;}
    public string? office_name {get;set;}

}
