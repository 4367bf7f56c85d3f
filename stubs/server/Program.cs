// Stand-in for the two web sites that the client talks to and that can't be reached here:
// pricehost.example (sign-in, /client/auth.php) and jalridex.example (the action list, coupon sum
// and server message, /client/response/{u}/{h}/). It answers both from the data files beside it:
// accounts.xml (the accounts) and actions.xml (the actions with their end times, and a message).
using System.Globalization;
using System.Text;
using System.Xml.Linq;

var app = WebApplication.Create(args);

XElement Load(string file) => XElement.Load(Path.Combine(AppContext.BaseDirectory, file));

IResult Xml(XElement root) => Results.Text(root.ToString(SaveOptions.DisableFormatting), "text/xml", Encoding.UTF8);

app.MapGet("/client/auth.php", (string? email, string? password) =>
{
    var account = Load("accounts.xml").Elements("account")
        .FirstOrDefault(a => string.Equals((string?)a.Element("email"), email, StringComparison.OrdinalIgnoreCase));
    string status = account == null ? "Пользователь с таким email не найден"
        : (string?)account.Element("password") != password ? "Неверный пароль" : "ok";
    var result = new XElement("result", new XElement("status", status));
    if (status == "ok")
    {
        string[] fields = { "first_name", "last_name", "u", "h", "up" };
        result.Add(fields.Select(field => account!.Element(field)));
    }
    return Xml(new XElement("auth", result));
});

app.MapGet("/client/response/{u}/{h}/", (string u, string h) =>
{
    var account = Load("accounts.xml").Elements("account")
        .FirstOrDefault(a => (string?)a.Element("u") == u && (string?)a.Element("h") == h);
    if (account == null)
    {
        return Xml(new XElement("response", new XElement("status", "Неверный ключ доступа")));
    }
    var site = Load("actions.xml");
    var current = new XElement("current");
    foreach (var action in site.Elements("action"))
    {
        var left = DateTimeOffset.Parse((string)action.Element("ends")!, CultureInfo.InvariantCulture) - DateTimeOffset.Now;
        if (left > TimeSpan.Zero)
        {
            current.Add(new XElement("action", action.Elements().Where(e => e.Name != "ends"),
                new XElement("time_left", $"До конца акции {(int)left.TotalHours} ч. {left.Minutes} мин.")));
        }
    }
    var response = new XElement("response", new XElement("status", "ok"), account.Element("coupon_summ"), new XElement("actions", current));
    var message = site.Element("message");
    if (message != null)
    {
        response.Add(new XElement("message", message.Element("xaml")!.Nodes()),
            new XElement("message_name", (string?)message.Element("name")),
            new XElement("message_dt", (string?)message.Element("dt")));
    }
    return Xml(response);
});

app.Run();
