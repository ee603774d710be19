/*
 * A control whose IsSpinning dependency property switches its template between the "Spinning" and
 * "Normal" visual states. Changes to the property move the state with animated transitions.
 * Applying the template sets the state without a transition, so a newly templated control appears
 * directly in its current state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
namespace Valnebex.Web.Silverlight.Core.Controls
{
    public class WaitAnimation : Control
    {
        private static Type s_thisType = typeof( WaitAnimation );

        /// <summary>
        /// Defaults to false, so the control starts in Normal.
        /// </summary>
        public static readonly DependencyProperty IsSpinningProperty =
          DependencyProperty.Register("IsSpinning", typeof(bool), s_thisType, new PropertyMetadata(false, new PropertyChangedCallback(IsSpinningChanged) ));

        public bool IsSpinning
        {
            set { this.SetValue( IsSpinningProperty, value ); }
            get { return ( bool )this.GetValue( IsSpinningProperty ); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The false argument skips the transition on first display.
            VisualStateManager.GoToState( this, this.IsSpinning ? "Spinning" : "Normal", false );
        }

        private static void IsSpinningChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            WaitAnimation wtAnim;
            wtAnim = d as WaitAnimation;
            // Runs on every change of IsSpinning; OnApplyTemplate re-applies the state once the
            // template is available.
            if ( wtAnim.IsSpinning )
            {
                VisualStateManager.GoToState( wtAnim, "Spinning", true );
            }
            else
            {
                VisualStateManager.GoToState( wtAnim, "Normal", true );
            }
        }
    }
}
