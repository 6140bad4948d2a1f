/*
 * Plain data for one main navigation entry: title, icon text, dropdown flag with item names, and a
 * WPF context menu.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace MusicApp.Models
{
    public class MainNavItemModel
    {
        public string Title { get; set; }
        public string Icon { get; set; }
        public bool IsDropdown { get; set; }
        public List<string> DropdownItems { get; set; }
        public ContextMenu ItemContextMenu { get; set; }
    }
}
