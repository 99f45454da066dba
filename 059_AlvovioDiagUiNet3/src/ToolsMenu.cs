/*
 * Builds the Tools menu from two fixed entries followed by custom entries taken from
 * AppUi.Current.ToolsMenuItems. The full list is built once, on first use, and cached in a static
 * field. Custom blocks are ordered by product name and then by their ShowAfterProducts
 * dependencies, and blocks marked SeparateFromOtherProducts go last; a dependency cycle throws.
 * Visibility of the fixed items and of branded custom items is bound one-way to the shared
 * UiProperties display mode.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.UI;

namespace Alvovio.Diag.Ui.Net3
{
    class ToolsMenu : SdMenuItem
    {
        public ToolsMenu()
            : base("Tools_LT", GetItems)
        {
            // The two fixed items are static, so each new ToolsMenu binds them again. Their
            // converters compare the display mode with BusinessNA and with Consumer respectively.
            BindingOperations.SetBinding(_ForSupport, IsVisibleProperty, new Binding("UiProductDisplayMode") { 
                Source = UiProperties.Current, 
                Mode = BindingMode.OneWay, 
                Converter = new EqualityConverter(),
                ConverterParameter = ProductBrand.BusinessNA
            });
            BindingOperations.SetBinding(_ValmebexCertTest, SdMenuItem.IsVisibleProperty, new Binding("UiProductDisplayMode")
            {
                Source = UiProperties.Current,
                Mode = BindingMode.OneWay,
                Converter = new HasFlagsConverter(null),
                ConverterParameter = ProductBrand.Consumer
            });
        }

        /// <summary>
        /// The base constructor call reads this property, so the first ToolsMenu constructed builds
        /// the list, and later menus get the same cached list.
        /// </summary>
        private static List<SdMenuItem> GetItems
        {
            get
            {
                if (m_final_items == null)
                {
                    AddCustomMenuOptions();
                }
                return m_final_items;
            }
        }

        /// <summary>
        /// Both fixed items are limited to the report file status OpenNotAllowed.
        /// </summary>
        static SdMenuItem _ForSupport = new SdMenuItem("CollectForSupport_LT", () => { AppUi3.Current.QueueOverlay(new ScanOverlayVM(ScanOverlayVM.Mode.DataCollection, false), false); })
        {
            VisibleForReportFileStatuses = OpenReportFileStatus.OpenNotAllowed,
        };
        static SdMenuItem _ValmebexCertTest = new SdMenuItem("ValmebexCertTest_LT", () => { new VipAction().Clicked(null); })
        {
            VisibleForReportFileStatuses = OpenReportFileStatus.OpenNotAllowed,
        };
        /// <summary>
        /// The fixed items, in display order, are copied to the front of the final list.
        /// </summary>
        static List<SdMenuItem> m_items = new List<SdMenuItem> { _ValmebexCertTest, _ForSupport };
        static List<SdMenuItem> m_final_items = null;

        /// <summary>
        /// Works recursively: an item with sub-items becomes a sub-menu, and any other item runs
        /// the action. The same action is passed down every level, so the block's RunAction handles
        /// leaves at any depth.
        /// </summary>
        private static SdMenuItem CreateMenuItem(CustomMenuItem item, System.Action<string> action)
        {
            List<SdMenuItem> subitems = null;
            SdMenuItem menuItem = null;

            if (item.SubMenuItems != null && item.SubMenuItems.Count > 0)
            {
                subitems = new List<SdMenuItem>();
                foreach (CustomMenuItem smi in item.SubMenuItems)
                {
                    subitems.Add(CreateMenuItem(smi, action));
                }
                menuItem = new SdMenuItem(item.LTID, subitems) { VisibleForReportFileStatuses = item.Mode };
            }
            else
            {
                menuItem = new SdMenuItem(item.LTID, action) { VisibleForReportFileStatuses = item.Mode };
            }

            // An item branded other than All is visible only when the display mode has its brand
            // flag and its own IsVisible is true, and its enabled state follows the item's
            // IsEnabled. Items branded All get neither binding.
            if (item.Brand != ProductBrand.All)
            {
                MultiBinding mb = new MultiBinding();
                mb.Converter = new MultiBoolAndConverter();
                mb.Bindings.Add(new Binding("UiProductDisplayMode")
                {
                    Source = UiProperties.Current,
                    Mode = BindingMode.OneWay,
                    Converter = new HasFlagsConverter(null),
                    ConverterParameter = item.Brand
                });
                mb.Bindings.Add(new Binding("IsVisible")
                {
                    Source = item,
                    Mode = BindingMode.OneWay
                });
                BindingOperations.SetBinding(menuItem, SdMenuItem.IsVisibleProperty, mb);

                BindingOperations.SetBinding(menuItem, SdMenuItem.IsEnabledProperty, new Binding("IsEnabled")
                {
                    Source = item,
                    Mode = BindingMode.OneWay
                });
            }

            return menuItem;
        }
        private static void AddCustomMenuOptions()
        {
            // SortCustomBlocks sorts the given list in place, so AppUi.Current.ToolsMenuItems is
            // reordered by product name.
            List<ICustomMenuItems> sorted_sections = SortCustomBlocks(AppUi.Current.ToolsMenuItems);
            m_final_items = new List<SdMenuItem>(m_items);
            foreach (ICustomMenuItems block in sorted_sections)
            {
                if (block.MenuItems != null && block.MenuItems.Count > 0)
                {
                    if (block.SeparateFromOtherProducts)
                    {
                        // A null entry is added before each separated block, and a null custom
                        // item is also passed through as a null entry.
                        m_final_items.Add(null);
                    }
                    foreach (CustomMenuItem customItem in block.MenuItems)
                    {
                        if (customItem == null)
                        {
                            m_final_items.Add(null);
                            continue;
                        }
                        SdMenuItem menuItem = CreateMenuItem(customItem, block.RunAction);
                        m_final_items.Add(menuItem);
                    }
                }
            }
        }
        /// <summary>
        /// Orders blocks so each one comes after every product in its ShowAfterProducts. For
        /// example, with blocks A, B (after C) and C: A is placed, B waits because C is pending, C
        /// is placed, and then the waiting pass adds B, giving A, C, B.
        /// </summary>
        private static List<ICustomMenuItems> SortCustomBlocks(List<ICustomMenuItems> source)
        {
            List<ICustomMenuItems> sorted = new List<ICustomMenuItems>();
            List<ICustomMenuItems> waiting_list = new List<ICustomMenuItems>();
            List<ICustomMenuItems> separated_list = new List<ICustomMenuItems>();
            Set<string> remaining_products = new Set<string>();

            // Sorting by product name first gives alphabetical order among blocks that become
            // ready together.
            source.Sort((ICustomMenuItems a, ICustomMenuItems b) => { return a.Product.CompareTo(b.Product); });
            foreach (ICustomMenuItems block in source)
                remaining_products.Add(block.Product);

            foreach (ICustomMenuItems block in source)
            {
                if (block.SeparateFromOtherProducts)
                {
                    separated_list.Add(block);
                    remaining_products.Remove(block.Product);
                }
                else if (ReadyToShow(block, remaining_products))
                {
                    sorted.Add(block);
                    remaining_products.Remove(block.Product);
                }
                else
                    waiting_list.Add(block);
            }

            // Waiting blocks are resolved before separated ones, so a separated block's product
            // does not hold them back; it is pending again while the separated blocks are placed.
            AddBlocks(sorted, waiting_list, remaining_products);
            foreach (ICustomMenuItems block in separated_list)
                remaining_products.Add(block.Product);
            AddBlocks(sorted, separated_list, remaining_products);

            return sorted;
        }
        /// <summary>
        /// Makes repeated passes over source, moving every ready block to dest, until a pass moves
        /// nothing. Any blocks still left then depend on one another in a cycle and cause the
        /// throw.
        /// </summary>
        private static void AddBlocks(List<ICustomMenuItems> dest, List<ICustomMenuItems> source, Set<string> remaining_products)
        {
            bool found;
            do
            {
                found = false;
                for (int i = 0; i < source.Count; i++)
                {
                    ICustomMenuItems block = source[i];
                    if (ReadyToShow(block, remaining_products))
                    {
                        dest.Add(block);
                        remaining_products.Remove(block.Product);
                        found = true;
                        source.RemoveAt(i);
                        // Steps back so the block that shifts into index i after RemoveAt is not
                        // skipped.
                        i--;
                    }
                }
            } while (found);
            if (source.Count != 0)
            {
                throw new System.InvalidOperationException("Circular reference in custom menus involving " + source[0].Product);
            }
        }
        private static bool ReadyToShow(ICustomMenuItems block, Set<string> remaining_products)
        {
            if (block.ShowAfterProducts == null)
                return true;
            // A dependency on a product that has no pending block never holds a block back.
            return !block.ShowAfterProducts.TrueForAny((string p) => { return remaining_products.Contains(p); });
        }
    }
}
