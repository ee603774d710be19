/*
 * A lazily created singleton that hands out context ids as random positive numbers and never
 * repeats one it has issued. Issued ids are kept in a list for as long as the instance lives.
 * Instance creation and id generation are both done under a lock, so concurrent callers receive
 * distinct values.
 */
using System;
using System.Collections.Generic;

namespace Valnebex.Web.Silverlight.Core.DomainModel
{
    public class ContextIdManager
    {
        #region STATIC

        private static ContextIdManager s_Instance;

        public static ContextIdManager Instance
        {
            get
            {
                lock( typeof( ContextIdManager ) )
                {
                    if( s_Instance == null )
                    {
                        s_Instance = new ContextIdManager();
                    }

                    return s_Instance;
                }
            }
        }
        #endregion STATIC

        #region Constructor

        private ContextIdManager()
        {
            
        }

        #endregion Constructor

        #region Methods

        public ulong GenerateContextId()
        {
            ulong uiId = 0;
            
            lock ( this )
            {
                do
                {
                    // Next(1, int.MaxValue) yields 1 to int.MaxValue - 1, so 0 is never issued.
                    // The loop draws again while the value is already in the list. The list's
                    // linear Contains check grows with each id issued.
                    uiId = ( ulong )_random.Next( 1, int.MaxValue );
                } while ( _exisitingContextId.Contains( uiId ) != false );

                _exisitingContextId.Add( uiId );
                return uiId;
            }
            
        }

        #endregion Methods

        #region Private variable

        private Random _random = new Random();
        private List< ulong > _exisitingContextId = new List< ulong >();

        #endregion Private variable
    }
}
