/*
 * Adds the trade rumor campaign behavior when a game starts. It does so only when the settings
 * instance still carries the expected Id. Any exception thrown while adding it is shown in a
 * message box instead of being passed up to the game.
 */
using System;
using TaleWorlds.Core;
using TaleWorlds.CampaignSystem;
using TaleWorlds.MountAndBlade;
using System.Windows.Forms;

namespace LatestTradeRumors
{
    public class LatestTradeRumors : MBSubModuleBase
    {
        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            base.OnGameStart(game, gameStarterObject);
            if (LatestTradeRumorsSettings.Instance.Id == "Latest Trade Rumors")
            {
                try
                {
                    // Other game modes pass a starter that is not a CampaignGameStarter, so no
                    // behavior is added for them.
                    if (gameStarterObject is CampaignGameStarter campaignGameStarterObject)
                    {
                        campaignGameStarterObject.AddBehavior(new LatestTradeRumorsBehavior());
                    }


                }
                catch (Exception e)
                {
                    MessageBox.Show("\nLatest Trade Rumors mod is not initialized\n\n" + ExceptionHandler.ToString(e));
                }
            }
        }
    }
}
