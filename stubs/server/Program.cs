// Stand-in for the network's web server: `dotnet run --project stubs/server --urls http://127.0.0.1:5080`.
SocialServer.Build(args).Run();
