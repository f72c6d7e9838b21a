// Stand-in for the backend server of SOLRITRA.Web, which this project does not have.
SOLRITRA.Backend.BackendHost.Build(args).Run();
