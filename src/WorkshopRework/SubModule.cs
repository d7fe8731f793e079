/*
 * Adds the workshop behavior when a campaign game starts, and runs queued callbacks on the next
 * application tick. ExecuteActionOnNextTick appends to a static list. OnApplicationTick swaps in a
 * fresh list before running the old one, so an action that queues another action defers it to the
 * tick after rather than extending the current loop.
 */
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace WorkshopRework
{
    public class SubModule : MBSubModuleBase
    {
        private static List<Action> nextTickActions = new List<Action>();

        public static void ExecuteActionOnNextTick(Action action)
        {
            nextTickActions.Add(action);
        }

        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            base.OnGameStart(game, gameStarterObject);
            if (gameStarterObject is CampaignGameStarter campaignGameStarter)
            {
                campaignGameStarter.AddBehavior(new BetterWorkshopBehavior());
            }
        }

        protected override void OnApplicationTick(float dt)
        {
            base.OnApplicationTick(dt);
            List<Action> actions = nextTickActions;
            nextTickActions = new List<Action>();
            foreach (Action action in actions)
            {
                action();
            }
        }
    }
}
