/*
 * Its AddModuleViewsToRegions override puts a PlayerView, bound to a new PlayerViewModel, into the
 * Prism region "PlayerRegion" through the region manager passed to the constructor.
 */
using Prism.Regions;
using Common;
using Player.Views;
using Player.ViewModels;

namespace Player
{
    public class PlayerModule : BaseModule
    {
        private readonly IRegionManager regionManager;

        public PlayerModule(IRegionManager rm)
        {
            this.regionManager = rm;
        }

        protected override void AddModuleViewsToRegions()
        {
            this.regionManager.AddToRegion("PlayerRegion", new PlayerView(new PlayerViewModel()));
        }
    }
}
