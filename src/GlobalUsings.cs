// Names the controllers and view models use for the contract's enums.
global using AccountRole = SOLRITRA.Web.AccountRoleModel;
global using Priorities = SOLRITRA.Web.PrioritiesModel;
global using Status = SOLRITRA.Utility.Models.Status;
