// Posted pending rows are lost when this stops.
ApiServerApp.Create(args).Run();
