// Stand-in for the validator server that settles the wager: listens on VALIDATOR_URL (default http://localhost:5080/),
// prints each finalize call's parameters and answers 200; anything else gets 404. It pays nobody.
using System;
using System.Net;

string url = (Environment.GetEnvironmentVariable("VALIDATOR_URL") ?? "http://localhost:5080").TrimEnd('/') + "/";
var listener = new HttpListener();
listener.Prefixes.Add(url);
listener.Start();
Console.WriteLine("Validator stand-in listening on " + url);
while (true)
{
    var context = listener.GetContext();
    var request = context.Request;
    if (request.Url.AbsolutePath.EndsWith("/finalize"))
    {
        Console.WriteLine("finalize");
        foreach (string key in request.QueryString)
            Console.WriteLine($"  {key} = {request.QueryString[key]}");
    }
    else
        context.Response.StatusCode = 404;
    context.Response.Close();
}
