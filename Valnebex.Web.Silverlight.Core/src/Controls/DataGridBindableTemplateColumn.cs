using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

namespace Valnebex.Web.Silverlight.Core.Controls
{
    /// <summary>
    /// USed to support binding in the Header of the column and set the visibility.
    /// </summary>
    public class DataGridBindableTemplateColumn : DataGridBoundColumn
    {

        /// <summary>
        /// DependencyProperty design-time support for bindings.
        /// </summary>
        internal static readonly DependencyProperty HeaderValueProperty =
            DependencyProperty.Register("HeaderValue", typeof(object), typeof(DataGridBindableTemplateColumn), new PropertyMetadata(null, OnHeaderValuePropertyChanged));

        /// <summary>
        /// Defaults to Visible, so a column with no VisibilityBinding stays shown.
        /// </summary>
        internal static readonly DependencyProperty VisibilityValueProperty =
            DependencyProperty.Register("VisibilityValue", typeof(Visibility), typeof(DataGridBindableTemplateColumn), new PropertyMetadata(Visibility.Visible, OnVisibilityPropertyPropertyChanged));

        /// <summary>
        /// Kept so the getter returns the Binding as given; the value itself lives on the internal
        /// dependency properties.
        /// </summary>
        private Binding _headerBinding;
        private Binding _visibilityBinding;

        /// <summary>
        /// Either template alone is enough: the element generators fall back to the other one.
        /// </summary>
        private DataTemplate _cellEditingTemplate;
        private DataTemplate _cellTemplate;

        private static void OnVisibilityPropertyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var column = d as DataGridBindableTemplateColumn;
            if (column != null)
            {
                column.OnVisibilityPropertyChanged((Visibility)e.OldValue, (Visibility)e.NewValue);
            }
        }

        private static void OnHeaderValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var column = d as DataGridBindableTemplateColumn;
            if (column != null)
            {
                column.OnHeaderValueChanged(e.OldValue, e.NewValue);
            }
        }

        /// <summary>
        /// Gets or sets the binding for the column's header.
        /// </summary>
        public Binding HeaderBinding
        {
            get{
                return _headerBinding;
            }
            
            set
            {
                // Reference comparison, so assigning the same Binding instance again does nothing.
                if (_headerBinding != value)
                {
                    _headerBinding = value;

                    if (_headerBinding != null)
                    {
                        // A header source that throws or fails conversion must not raise
                        // validation errors on the column.
                        _headerBinding.ValidatesOnExceptions = false;
                        _headerBinding.NotifyOnValidationError = false;

                        // Apply the binding to the internal HeaderValueProperty for this column.
                        BindingOperations.SetBinding(this, HeaderValueProperty, _headerBinding);
                    }
        
                }
            }
        }

        /// <summary>
        /// Bound against the internal VisibilityValue property, whose callback copies each new
        /// value onto the column's Visibility.
        /// </summary>
        public Binding VisibilityBinding
        {
            get
            {
                return _visibilityBinding;
            }
            set
            {
                if(_visibilityBinding!= value)
                {
                    _visibilityBinding = value;
                    if(_visibilityBinding!= null)
                    {
                        // Same as the header binding: a failing source must not raise validation
                        // errors on the column.
                        _visibilityBinding.ValidatesOnExceptions = false;
                        _visibilityBinding.NotifyOnValidationError = false;
                        BindingOperations.SetBinding(this,VisibilityValueProperty,_visibilityBinding); 

                    }

                }
            }
        }

        /// <summary>
        /// Gets or sets the template that is used for the cell when it allows editing.
        /// </summary>
        public DataTemplate CellEditingTemplate
        {
            get
            {
                return _cellEditingTemplate;
            }

            set
            {
                if (_cellEditingTemplate != value)
                {
                    _cellEditingTemplate = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the template that is used for the cell when it does not allow editing.
        /// </summary>
        public DataTemplate CellTemplate
        {
            get
            {
                return _cellTemplate;
            }

            set
            {
                if (_cellTemplate != value)
                {
                    _cellTemplate = value;
                }
            }
        }

        protected override void CancelCellEdit(FrameworkElement editingElement, object uneditedValue)
        {
            editingElement = GenerateEditingElement(null, null);
        }

        /// <summary>
        /// Template order: editing template, then cell template. LoadContent builds a new element
        /// on every call.
        /// </summary>
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            if (CellEditingTemplate != null)
            {
                return CellEditingTemplate.LoadContent() as FrameworkElement;
            }

            if (CellTemplate != null)
            {
                // Default to show the cell template when no cell editing template was provided.
                return CellTemplate.LoadContent() as FrameworkElement;
            }
            // Outside a design tool a column with neither template throws. In a designer it
            // returns null so the designer can still render.
            if (!DesignerProperties.IsInDesignTool)
            {
                throw new Exception(string.Format("Missing template for type '{0}'", typeof(DataGridBindableTemplateColumn)));
            }

            return null;
        }

        /// <summary>
        /// Template order: cell template, then editing template, mirroring GenerateEditingElement.
        /// </summary>
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            if (CellTemplate != null)
            {
                return CellTemplate.LoadContent() as FrameworkElement;
            }

            if (CellEditingTemplate != null)
            {
                // Show the cell editing template when no cell template was provided.
                return CellEditingTemplate.LoadContent() as FrameworkElement;
            }

            if (!DesignerProperties.IsInDesignTool)
            {
                throw new Exception(string.Format("Missing template for type '{0}'", typeof(DataGridBindableTemplateColumn)));
            }

            return null;
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            return null;
        }

        /// <summary>
        /// Callback for the HeaderValue binding.
        /// </summary>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        protected virtual void OnHeaderValueChanged(object oldValue, object newValue)
        {
            // As the internal binding is performed against HeaderValueProperty we need to forward
            // changes to the Header property ourselves.
            Header = newValue;
        }

        /// <summary>
        /// Called only from the VisibilityValue callback, so the column follows whatever the
        /// binding supplies.
        /// </summary>
        protected virtual void OnVisibilityPropertyChanged(Visibility oldValue, Visibility newValue)
        {
            Visibility = newValue;
        }
    }
}
