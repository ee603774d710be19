using System.ComponentModel.DataAnnotations;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ProtectorNet.WebServices.ReportsService;
