/*
 * Opens a diagnostic window with two fully expanded trees. One is built from the visual tree of
 * the given Visual, and the other from the logical tree of the given object. Each node shows the
 * type name, plus the element's Name where one is available.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.Collections;

namespace SharedLibrary.Util {
    /// <summary>
    /// Interaction logic for WPFTreeView.xaml
    /// </summary>
    public partial class WPFTreeView : Window {
        private Visual visual;
        private Object obj;

        public WPFTreeView(Visual visual, Object obj) {
            this.visual = visual;
            this.obj = obj;
            Loaded += new RoutedEventHandler(WPFTreeView_Loaded);
            InitializeComponent();
        }

        private void WPFTreeView_Loaded(object sender, RoutedEventArgs e) {
            PrintVisualTree(visual, visualTreeView);
            PrintLogicalTree(obj, logicalTreeView);
        }

        /// <summary>
        /// Recurses through VisualTreeHelper children. A non-FrameworkElement visual has no name,
        /// so only its type name is shown.
        /// </summary>
        public void PrintVisualTree(Visual v, ItemsControl parent) {
            string name = null;

            if (v is FrameworkElement)
                name = ((FrameworkElement)v).Name;

            TreeViewItem item = new TreeViewItem();
            item.Header = v.GetType().Name + (name != null ? ", Name: " + name : "");
            item.IsExpanded = true;
            parent.Items.Add(item);
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(v); ++i) {
                PrintVisualTree((Visual)VisualTreeHelper.GetChild(v, i), item);
            }
        }

        /// <summary>
        /// Logical children can be things other than FrameworkElements, such as plain strings.
        /// These become leaf nodes showing only their type name.
        /// </summary>
        public void PrintLogicalTree(Object obj, ItemsControl parent) {
            if (obj is FrameworkElement) {
                FrameworkElement element = (FrameworkElement)obj;
                TreeViewItem item = new TreeViewItem();
                item.Header = element.GetType().Name + ", Name: " + element.Name;
                item.IsExpanded = true;
                parent.Items.Add(item);
                IEnumerable children = LogicalTreeHelper.GetChildren(element);
                foreach (Object child in children) {
                    PrintLogicalTree(child, item);
                }
            } else {
                TreeViewItem item = new TreeViewItem();
                item.Header = obj.GetType().Name;
                parent.Items.Add(item);
            }
        }
    }
}
