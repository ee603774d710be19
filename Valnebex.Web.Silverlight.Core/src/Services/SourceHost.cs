/*
 * Holds the base URL that request paths are appended to.
 */
using System;

namespace Valnebex.Web.Silverlight.Core.Services
{
    public class SourceHost
    {
        private static string m_BasicUrl = "http://localhost";

        public static string BasicUrl
        {
            get { return m_BasicUrl; }
            set
            {
                m_BasicUrl = value;

                if (!String.IsNullOrEmpty(m_BasicUrl))
                {
                    if (m_BasicUrl[m_BasicUrl.Length - 1] != '/')
                    {
                        m_BasicUrl += '/';
                    }
                }
            }
        }
    }
}
