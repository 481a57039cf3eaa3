// Stand-in for Xamarin.Forms (not served here): the element tree, the views and pages the app's XAML names,
// bindings and triggers. It draws nothing and lays nothing out; a host reads the tree and taps through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    internal sealed class ElementCollection<T> : Collection<T>
    {
        readonly Action<T> added;

        public ElementCollection(Action<T> added)
        {
            this.added = added;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            added(item);
        }
    }

    public abstract class BindableObject
    {
        object bindingContext;
        readonly List<BindingExpression> expressions = new List<BindingExpression>();

        public object BindingContext
        {
            get => bindingContext ?? InheritedBindingContext;
            set
            {
                bindingContext = value;
                BindingContextChanged();
            }
        }

        internal bool HasOwnBindingContext => bindingContext != null;

        internal virtual object InheritedBindingContext => null;

        internal void SetBinding(PropertyInfo property, Binding binding)
        {
            AddExpression(new BindingExpression(binding, property.PropertyType,
                value => property.SetValue(this, XamlLoader.ConvertTo(value, property.PropertyType))));
        }

        internal void AddExpression(BindingExpression expression)
        {
            expressions.Add(expression);
            expression.Apply(BindingContext);
        }

        internal void RemoveExpression(BindingExpression expression)
        {
            expressions.Remove(expression);
            expression.Detach();
        }

        internal virtual void BindingContextChanged()
        {
            foreach (var expression in expressions.ToList())
            {
                expression.Apply(BindingContext);
            }
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged()
        {
        }
    }

    public class Element : BindableObject
    {
        Element parent;
        readonly List<Element> children = new List<Element>();
        internal readonly Dictionary<string, object> NameScope = new Dictionary<string, object>();

        public Element Parent
        {
            get => parent;
            set
            {
                if (parent == value)
                {
                    return;
                }
                parent?.children.Remove(this);
                parent = value;
                parent?.children.Add(this);
                if (!HasOwnBindingContext)
                {
                    BindingContextChanged();
                }
            }
        }

        public IReadOnlyList<Element> LogicalChildren => children;

        internal override object InheritedBindingContext => parent?.BindingContext;

        internal override void BindingContextChanged()
        {
            base.BindingContextChanged();
            foreach (var child in children.Where(c => !c.HasOwnBindingContext).ToList())
            {
                child.BindingContextChanged();
            }
        }

        // A single child (a page's or scroll view's content, a cell's view) is adopted by its owner.
        internal void SetChild<T>(ref T field, T value) where T : Element
        {
            field = value;
            value.Parent = this;
        }

        /// <summary>
        /// Looks only in this element's own dictionary, which the loader fills only on the page it
        /// loads, and does not walk up through parents. Xamarin.Forms instead searches the nearest
        /// enclosing name scope and throws when there is none.
        /// </summary>
        public T FindByName<T>(string name)
        {
            return NameScope.TryGetValue(name, out var found) ? (T)found : default;
        }
    }

    public class VisualElement : Element
    {
        public VisualElement()
        {
            Triggers = new ElementCollection<TriggerBase>(trigger => trigger.Attach(this));
        }

        public bool IsVisible { get; set; } = true;

        public Color BackgroundColor { get; set; }

        public IList<TriggerBase> Triggers { get; }

        /// <summary>
        /// Stays null until it is set, unlike Xamarin.Forms, where the getter creates an empty
        /// dictionary on first read.
        /// </summary>
        public ResourceDictionary Resources { get; set; }
    }

    public class View : VisualElement
    {
        public View()
        {
            GestureRecognizers = new ElementCollection<TapGestureRecognizer>(recognizer => recognizer.Parent = this);
        }

        public IList<TapGestureRecognizer> GestureRecognizers { get; }
    }

    public class TapGestureRecognizer : Element
    {
        public ICommand Command { get; set; }

        public object CommandParameter { get; set; }

        // What the platform does when the view this recognizer is on is tapped.
        public void SendTapped(View sender)
        {
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : View where T : View
    {
        protected Layout()
        {
            Children = new ElementCollection<T>(child => child.Parent = this);
        }

        public IList<T> Children { get; }
    }

    public class StackLayout : Layout<View>
    {
    }

    public class Grid : Layout<View>
    {
    }

    [ContentProperty("Content")]
    public class ScrollView : View
    {
        View content;

        public View Content
        {
            get => content;
            set => SetChild(ref content, value);
        }
    }

    public class Label : View
    {
        public string Text { get; set; }
    }

    public class Button : View
    {
        public string Text { get; set; }

        public ICommand Command { get; set; }

        public object CommandParameter { get; set; }

        public event EventHandler Clicked;

        // What the platform does when the button is tapped.
        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value)
        {
            Value = value;
        }

        public bool Value { get; }
    }

    public class Switch : View
    {
        bool isToggled;

        public bool IsToggled
        {
            get => isToggled;
            set
            {
                if (isToggled != value)
                {
                    isToggled = value;
                    Toggled?.Invoke(this, new ToggledEventArgs(value));
                }
            }
        }

        public event EventHandler<ToggledEventArgs> Toggled;
    }

    public class Image : View
    {
    }

    public class BoxView : View
    {
    }

    public class Cell : Element
    {
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View view;

        public View View
        {
            get => view;
            set => SetChild(ref view, value);
        }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item)
        {
            Group = group;
            Item = item;
        }

        public object Group { get; }

        public object Item { get; }
    }

    public class ListView : View
    {
        IEnumerable itemsSource;
        DataTemplate itemTemplate;
        readonly List<Cell> cells = new List<Cell>();

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource is INotifyCollectionChanged oldItems)
                {
                    oldItems.CollectionChanged -= OnItemsChanged;
                }
                itemsSource = value;
                if (itemsSource is INotifyCollectionChanged newItems)
                {
                    newItems.CollectionChanged += OnItemsChanged;
                }
                Rebuild();
            }
        }

        public DataTemplate ItemTemplate
        {
            get => itemTemplate;
            set
            {
                itemTemplate = value;
                Rebuild();
            }
        }

        /// <summary>
        /// A plain property here: setting it, or tapping a row, raises no ItemSelected event as
        /// Xamarin.Forms does.
        /// </summary>
        public object SelectedItem { get; set; }

        // One cell per item, each with its item as BindingContext.
        public IReadOnlyList<Cell> TemplatedItems => cells;

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        // What the platform does when the row at index is tapped.
        public void NotifyRowTapped(int index)
        {
            SelectedItem = cells[index].BindingContext;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, SelectedItem));
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        /// <summary>
        /// Any change to the items throws away every cell and templates new ones. Xamarin.Forms
        /// applies collection changes item by item, so a cell held from TemplatedItems here goes
        /// stale after the next change.
        /// </summary>
        void Rebuild()
        {
            cells.ForEach(cell => cell.Parent = null);
            cells.Clear();
            if (itemsSource == null || itemTemplate == null)
            {
                return;
            }
            foreach (var item in itemsSource)
            {
                var cell = (Cell)itemTemplate.CreateContent();
                cell.BindingContext = item;
                cell.Parent = this;
                cells.Add(cell);
            }
        }
    }
}
