using System;
using Valnebex.Web.Silverlight.Core.DomainModel.LiveTree;

namespace Valnebex.Web.Silverlight.Core.Data
{
    /// <summary>
    /// Provides access to most used types from xaml
    /// </summary>
    public sealed class TypeProvider
    {
        public Type LiveSite 
        {
            get 
            {
                return typeof(LiveSite);
            } 
        }
    }
}
