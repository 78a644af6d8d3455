// Does what other care software does: creates CarePlanAppAPIImpl and calls OUT_PUSH_02,
// OUT_PULL_02 or OUT_PULL_03 of the running program with the command-line arguments, then prints
// the JSON that comes back. Lists are comma-separated.
using CarePlanAppAPI.com;

var api = new CarePlanAppAPIImpl();
string[] List(string text) => text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
Console.WriteLine(args.FirstOrDefault() switch
{
    "OUT_PUSH_02" when args.Length == 6 => api.OUT_PUSH_02(int.Parse(args[1]), args[2], args[3], args[4], args[5]),
    "OUT_PULL_02" when args.Length == 5 => api.OUT_PULL_02(args[1], List(args[2]), args[3], args[4]),
    "OUT_PULL_03" when args.Length == 6 => api.OUT_PULL_03(args[1], List(args[2]), List(args[3]), args[4], args[5]),
    _ => "usage: OUT_PUSH_02 count office_number csv_folder attach_folder message\n"
        + "       OUT_PULL_02 category office_numbers year_month folder\n"
        + "       OUT_PULL_03 category office_numbers service_codes year_month folder",
});
