// Stand-in for the company's ESS back end: the auth API (api/mobile/...) and the service API
// (api/ess/...). Employees come from employees.json beside it; devices, OTPs, PINs and tokens
// live in memory, and each OTP is "texted" by writing it to the console and the outbox.
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

EssServer.Server.Start("http://localhost:5080/").WaitForShutdown();

namespace EssServer
{
    public class Request
    {
        public string employeeNumber { get; set; }
        public string appName { get; set; }
        public string otp { get; set; }
        public string userAgent { get; set; }
        public string clientUniqueIdentifier { get; set; }
        public string pin { get; set; }
        public string startYYMM { get; set; }
        public string endYYMM { get; set; }
        public string YYMM { get; set; }
        public string financialYearId { get; set; }
    }

    public class Employee
    {
        public string EmployeeNumber { get; set; }
        public string EmployeeName { get; set; }
        public string Photo { get; set; }
        public JsonObject MyDetails { get; set; }
        public JsonObject OrganisationDetails { get; set; }
        public List<Payslip> Payslips { get; set; }
        public List<Form16> Form16s { get; set; }
    }

    public class Payslip
    {
        public string YYMM { get; set; }
        public Dictionary<string, decimal> Earnings { get; set; }
        public Dictionary<string, decimal> Deductions { get; set; }
    }

    public class Form16
    {
        public string FinancialYearId { get; set; }
        public string Year { get; set; }
        public decimal GrossSalary { get; set; }
        public decimal TaxDeducted { get; set; }
    }

    class MobileDevice
    {
        public string EmployeeNumber;
        public string Pin;
        public string Token;
    }

    public static class Server
    {
        public static ConcurrentQueue<string> Outbox { get; } = new ConcurrentQueue<string>();
        static readonly ConcurrentDictionary<string, string> otps = new ConcurrentDictionary<string, string>();
        static readonly ConcurrentDictionary<string, MobileDevice> devices = new ConcurrentDictionary<string, MobileDevice>();
        static List<Employee> employees;

        public static WebApplication Start(string url)
        {
            employees = JsonSerializer.Deserialize<List<Employee>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "employees.json")));
            var builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            app.Urls.Add(url);

            var auth = app.MapGroup("/api/mobile");
            auth.MapPost("RequestDeviceRegistration", (Request r) =>
            {
                Employee employee = Find(r.employeeNumber);
                if (employee == null)
                    return Results.Json(new { result = "False", message = "Employee " + r.employeeNumber + " is not known" });
                SendOtp(employee.EmployeeNumber);
                return Results.Json(new { result = "True", employeeName = employee.EmployeeName });
            });
            auth.MapPost("RegisterDevice", (Request r) =>
            {
                if (r.employeeNumber == null || r.otp == null || !otps.TryRemove(new KeyValuePair<string, string>(r.employeeNumber, r.otp)))
                    return Results.BadRequest();
                string id = Guid.NewGuid().ToString();
                devices[id] = new MobileDevice { EmployeeNumber = r.employeeNumber };
                return Results.Json(new { result = "True", clientUniqueIdentifier = id });
            });
            auth.MapPost("ValidateOTPToResetPIN", (Request r) =>
            {
                MobileDevice device = Known(r.clientUniqueIdentifier);
                if (device == null || r.otp == null || !otps.TryGetValue(device.EmployeeNumber, out string otp) || otp != r.otp)
                    return Results.BadRequest();
                return Results.Text("True");
            });
            auth.MapPost("SetPIN", (Request r) =>
            {
                MobileDevice device = Known(r.clientUniqueIdentifier);
                if (device == null || string.IsNullOrEmpty(r.pin))
                    return Results.Json(new { result = "False" });
                device.Pin = r.pin;
                return Results.Json(new { result = "True", token = NewToken(device) });
            });
            auth.MapPost("ValidatePIN", (Request r) =>
            {
                MobileDevice device = Known(r.clientUniqueIdentifier);
                if (device == null || device.Pin == null || device.Pin != r.pin)
                    return Results.Json(new { result = "False" });
                return Results.Json(new { result = "True", token = NewToken(device) });
            });
            auth.MapPost("RequestToResetPIN", (Request r) =>
            {
                MobileDevice device = Known(r.clientUniqueIdentifier);
                if (device == null)
                    return Results.Text("False");
                SendOtp(device.EmployeeNumber);
                return Results.Text("True");
            });

            var service = app.MapGroup("/api/ess").AddEndpointFilter(async (context, next) =>
            {
                var headers = context.HttpContext.Request.Headers;
                Request r = context.GetArgument<Request>(0);
                MobileDevice device = Known(headers["CLIENT_IDENTIFIER"]);
                if (device == null || device.Token == null || device.Token != headers["AUTH_TOKEN"] || device.EmployeeNumber != r.employeeNumber)
                    return Results.Unauthorized();
                return await next(context);
            });
            service.MapPost("mydetails", (Request r) => Results.Json(Find(r.employeeNumber).MyDetails));
            service.MapPost("myOrganisationDetails", (Request r) => Results.Json(Find(r.employeeNumber).OrganisationDetails));
            service.MapPost("pictureBase64", (Request r) => Results.Json(Find(r.employeeNumber).Photo));
            service.MapPost("payslipyearlist", (Request r) =>
            {
                var years = new Dictionary<string, string>();
                foreach (Payslip payslip in Find(r.employeeNumber).Payslips.OrderByDescending(p => p.YYMM))
                {
                    int start = int.Parse(payslip.YYMM.Substring(0, 2)) - (int.Parse(payslip.YYMM.Substring(2)) < 4 ? 1 : 0);
                    years[$"{start:00}04-{start + 1:00}03"] = $"20{start:00}-{start + 1:00}";
                }
                return Results.Json(years);
            });
            service.MapPost("paysliplist", (Request r) => Results.Json(Find(r.employeeNumber).Payslips
                .Where(p => string.CompareOrdinal(p.YYMM, r.startYYMM) >= 0 && string.CompareOrdinal(p.YYMM, r.endYYMM) <= 0)
                .OrderBy(p => p.YYMM)
                .ToDictionary(p => p.YYMM, p => Month(p.YYMM))));
            service.MapPost("payslip", (Request r) =>
            {
                Employee employee = Find(r.employeeNumber);
                Payslip payslip = employee.Payslips.FirstOrDefault(p => p.YYMM == r.YYMM);
                if (payslip == null)
                    return Results.NotFound();
                var text = new StringBuilder();
                text.AppendLine("Payslip for " + Month(payslip.YYMM));
                text.AppendLine(employee.EmployeeName + " (" + employee.EmployeeNumber + ")");
                text.AppendLine("Earnings");
                foreach (var earning in payslip.Earnings)
                    text.AppendLine("  " + earning.Key + ": " + Amount(earning.Value));
                text.AppendLine("Deductions");
                foreach (var deduction in payslip.Deductions)
                    text.AppendLine("  " + deduction.Key + ": " + Amount(deduction.Value));
                text.AppendLine("Net pay: " + Amount(payslip.Earnings.Values.Sum() - payslip.Deductions.Values.Sum()));
                return Results.File(Encoding.UTF8.GetBytes(text.ToString()), "text/plain", "Payslip_" + employee.EmployeeNumber + "_" + payslip.YYMM + ".txt");
            });
            service.MapPost("form16yearlist", (Request r) => Results.Json(Find(r.employeeNumber).Form16s.ToDictionary(f => f.Year, f => f.FinancialYearId)));
            service.MapPost("form16fileName", (Request r) =>
            {
                Form16 form16 = Find(r.employeeNumber).Form16s.FirstOrDefault(f => f.FinancialYearId == r.financialYearId);
                return form16 == null ? Results.Ok() : Results.Json(FileName(r.employeeNumber, form16));
            });
            service.MapPost("form16fileNames", (Request r) => Results.Json(Find(r.employeeNumber).Form16s.ToDictionary(f => FileName(r.employeeNumber, f), f => f.FinancialYearId)));
            service.MapPost("form16", (Request r) =>
            {
                Employee employee = Find(r.employeeNumber);
                Form16 form16 = employee.Form16s.FirstOrDefault(f => f.FinancialYearId == r.financialYearId);
                if (form16 == null)
                    return Results.NotFound();
                string text = "Form 16 for the financial year " + form16.Year + "\n"
                    + employee.EmployeeName + " (" + employee.EmployeeNumber + ")\n"
                    + "Gross salary: " + Amount(form16.GrossSalary) + "\n"
                    + "Tax deducted: " + Amount(form16.TaxDeducted) + "\n";
                return Results.File(Encoding.UTF8.GetBytes(text), "text/plain", FileName(employee.EmployeeNumber, form16));
            });

            app.Start();
            return app;
        }

        static Employee Find(string employeeNumber)
        {
            return employees.FirstOrDefault(e => e.EmployeeNumber == employeeNumber);
        }

        static MobileDevice Known(string clientUniqueIdentifier)
        {
            return clientUniqueIdentifier != null && devices.TryGetValue(clientUniqueIdentifier, out MobileDevice device) ? device : null;
        }

        static void SendOtp(string employeeNumber)
        {
            string otp = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
            otps[employeeNumber] = otp;
            string text = "OTP for " + employeeNumber + ": " + otp;
            Console.WriteLine(text);
            Outbox.Enqueue(text);
        }

        static string NewToken(MobileDevice device)
        {
            return device.Token = Guid.NewGuid().ToString("N");
        }

        static string Month(string yymm)
        {
            return new DateTime(2000 + int.Parse(yymm.Substring(0, 2)), int.Parse(yymm.Substring(2)), 1).ToString("MMM yyyy", CultureInfo.InvariantCulture);
        }

        static string Amount(decimal amount)
        {
            return amount.ToString("0.00", CultureInfo.InvariantCulture);
        }

        static string FileName(string employeeNumber, Form16 form16)
        {
            return "Form16_" + employeeNumber + "_" + form16.Year + ".txt";
        }
    }
}
