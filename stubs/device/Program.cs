// The start: a console program that runs the app on the stand-in device and takes typed commands.
using System;

if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SERVER_URL")))
    Environment.SetEnvironmentVariable("SERVER_URL", SocialServer.Start());
return StandIn.Device.Run(typeof(prilerel.MainActivity).Assembly, Console.In);
