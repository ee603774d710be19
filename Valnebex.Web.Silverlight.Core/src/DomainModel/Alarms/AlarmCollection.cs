/*
 * An observable alarm list that keeps AknowledgedAlarmsCount equal to the number of alarms whose
 * IsAknowledged is false. On each collection change it subscribes added alarms to PropertyChanged,
 * unsubscribes removed ones, then recounts. A change of IsAknowledged on any subscribed alarm also
 * triggers a recount. The count raises its own PropertyChanged so bindings update.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Collections.Specialized;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Alarms
{
    public class AlarmCollection : ObservableCollection< Alarm >
    {
        private int _aknowledgedAlarmsCount;

        public int AknowledgedAlarmsCount 
        {
            
            get
            {
                return _aknowledgedAlarmsCount;
            }
            set 
            {
                _aknowledgedAlarmsCount = value;
                OnPropertyChanged( new PropertyChangedEventArgs( "AknowledgedAlarmsCount" ) );
            }
        }

        /// <summary>
        /// Override OnCollectionChanged to track items subscription on property changed
        /// </summary>
        /// <param name="args">OnCollectionChanged Args</param>
        protected override void OnCollectionChanged(
            NotifyCollectionChangedEventArgs args )
        {
            // Listeners receive CollectionChanged before the handlers are wired and the count is
            // refreshed.
            base.OnCollectionChanged( args );

            if ( args.NewItems != null )
            {
                foreach ( Alarm alarm in args.NewItems )
                {
                    alarm.PropertyChanged += new PropertyChangedEventHandler( item_PropertyChanged );
                }
            }

            if ( args.OldItems != null )
            {
                foreach ( Alarm alarm in args.OldItems )
                {
                    // Removing a newly built delegate works because delegate removal matches on
                    // target and method, not on the delegate reference.
                    alarm.PropertyChanged -= new PropertyChangedEventHandler( item_PropertyChanged );
                }
            }

            Calculate();

        }

        private void Calculate()
        {
            // Scans the whole list on every call. For example, three alarms with one acknowledged
            // give 2, and an empty collection gives 0.
            AknowledgedAlarmsCount = this.Where( a => a.IsAknowledged == false ).Count();
        }

        /// <summary>
        /// Called when a property has changed on any of the items in this collection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void item_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Other property changes are ignored. The string must match the one Alarm raises.
            if ( e.PropertyName == "IsAknowledged" )
            {
                Calculate();
            }
        }
    }
}
