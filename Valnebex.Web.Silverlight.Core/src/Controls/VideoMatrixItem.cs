/*
 * Keeps the template's "Selected" or "Normal" visual state in step with the IsSelected dependency
 * property. A change of the property and the application of the template both end in
 * SetSelectedState. The state is therefore correct whether IsSelected is set before or after the
 * template loads. IsSuspended is a plain flag kept in a field and raises no change notification.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Valnebex.Web.Silverlight.Core.Controls
{
    public class VideoMatrixItem : ContentControl
    {

        /// <summary>
        /// Register the IsSelected as DependencyProperty
        /// </summary>
        private static Type s_ThisType = typeof( VideoMatrixItem );

        /// <summary>
        /// Defaults to false, so a new item starts in the Normal state. The registered callback
        /// runs each time the value changes.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(
                "IsSelected",
                typeof( bool ),
                s_ThisType,
                new PropertyMetadata( false, OnIsSelectedPropertyChanged ) );

        #region Fields (1) 

        private bool _bIsSuspended;

        #endregion Fields 

        #region Constructors (1) 

        public VideoMatrixItem()
        {
            // Makes the control use the default style keyed by its own type, which supplies the
            // template that holds the visual states.
            base.DefaultStyleKey = typeof( VideoMatrixItem );
        }

        #endregion Constructors 

        #region Properties (2) 

        public bool IsSelected
        {
            set { SetValue( IsSelectedProperty, value ); }
            get { return ( bool )GetValue( IsSelectedProperty ); }
        }

        public bool IsSuspended
        {
            set
            {
                _bIsSuspended = value;
            }
            get
            {
                return _bIsSuspended;
            }
        }

        #endregion Properties 

        #region Methods (3) 

        // Public Methods (1) 

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Sets the state again once the template's states exist, because a state change made
            // before the template was applied had no states to switch to.
            SetSelectedState();
        }

        // Private Methods (2) 

        private static void OnIsSelectedPropertyChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e )
        {
            // The cast is unchecked. The property is registered on this type, so the callback only
            // receives instances of it.
            VideoMatrixItem item = ( VideoMatrixItem )d;
            item.SetSelectedState();
        }

        private void SetSelectedState()
        {
            if ( IsSelected )
            {
                // The true argument lets the transition between the two states animate.
                VisualStateManager.GoToState( this, "Selected", true );
            }
            else
            {
                VisualStateManager.GoToState( this, "Normal", true );
            }
        }

        #endregion Methods 
    }
}
