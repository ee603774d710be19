using System.Web;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ProtectorNet.WebServices.ReportsService;
