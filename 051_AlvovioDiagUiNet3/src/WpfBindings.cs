/*
 * Binding subclasses for XAML. BindVisibility converts a bool source to Visibility. BindToParentVM
 * binds to a property of the DataContext of the nearest ancestor ItemsControl, or of another Host
 * type. BindVisibilityToParentVM combines the two.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using VisibilityConverter = System.Windows.Controls.BooleanToVisibilityConverter;

namespace Alvovio.Diag.Ui.Net3
{
    public class BindVisibility : Binding
    {
        public BindVisibility() : base()
        {
            this.Converter = _Converter;
        }

        public BindVisibility(String path) : base(path)
        {
            this.Converter = _Converter;
        }

        /// <summary>
        /// A static field, so every BindVisibility shares one converter instance.
        /// </summary>
        static VisibilityConverter _Converter = new VisibilityConverter();
    }

    public class BindToParentVM : Binding
    {
        private PropertyPath  _Path;

        public BindToParentVM()
            : base()
        {
            // Ancestor level 1 selects the nearest ItemsControl above the target element.
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ItemsControl), 1);
        }

        public BindToParentVM(String path)
            : base("DataContext." + path)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ItemsControl), 1);
        }

        public new PropertyPath Path
        {
            get
            {
                return _Path;
            }
            set
            {
                _Path = value;
                // Setting Path "IsOpen" gives the underlying binding "DataContext.IsOpen", so the
                // value is read from the ancestor's view model. The getter returns the path as it
                // was set, without the prefix.
                base.Path = new PropertyPath("DataContext." + value.Path);
            }
        }

        public Type Host
        {
            get
            {
                return RelativeSource.AncestorType;
            }
            set
            {
                // This changes the ancestor type of the RelativeSource created in the constructor.
                // For example, Host=ListBox makes the binding search for the nearest ListBox
                // instead.
                RelativeSource.AncestorType = value;
            }
        }
    }

    public class BindVisibilityToParentVM : BindToParentVM
    {

        public BindVisibilityToParentVM() : base()
        {
            Converter = _Converter;
        }

        public BindVisibilityToParentVM(String path) : base(path)
        {
            Converter = _Converter;
        }

        static VisibilityConverter _Converter = new VisibilityConverter();
    }
}
