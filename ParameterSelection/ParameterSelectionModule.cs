/*
 * Registers the module's only tab: when the base module asks for its views, a SessionsView backed
 * by a new SessionsViewModel is added to "TabsRegion".
 */
using Common;
using Prism.Regions;
using ParameterSelection.Views;
using ParameterSelection.ViewModels;

namespace ParameterSelection
{
    public class ParameterSelectionModule : BaseModule
    {
        private readonly IRegionManager regionManager;

        public ParameterSelectionModule(IRegionManager rm)
        {
            this.regionManager = rm;
        }

        protected override void AddModuleViewsToRegions()
        {
            regionManager.AddToRegion("TabsRegion", new SessionsView(new SessionsViewModel()));
        }
    }
}
