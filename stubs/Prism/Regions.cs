/*
 * Stand-in for Prism.Regions (Prism is not served here): the shell marks a ContentControl with
 * RegionManager.RegionName, and AddToRegion puts a view into the control of that name.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionManager AddToRegion(string regionName, object view);
    }

    public class RegionManager : IRegionManager
    {
        private static readonly Dictionary<string, ContentControl> Regions = new Dictionary<string, ContentControl>();

        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager),
            new PropertyMetadata(null, (d, e) => Regions[(string)e.NewValue] = (ContentControl)d));

        public static void SetRegionName(DependencyObject host, string name) => host.SetValue(RegionNameProperty, name);

        public static string GetRegionName(DependencyObject host) => (string)host.GetValue(RegionNameProperty);

        public IRegionManager AddToRegion(string regionName, object view)
        {
            Regions[regionName].Content = view;
            return this;
        }
    }
}
