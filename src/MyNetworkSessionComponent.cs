using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Engine
{
    /// <summary>
    /// Session-type rules shared by the network code and the profile sign-in screen.
    /// </summary>
    public static class MyNetworkSessionComponent
    {
        /// <summary>
        /// True for the sessions that go through Xbox LIVE (player match and ranked), which need
        /// a LIVE profile with online privileges.
        /// </summary>
        public static bool IsOnlineSessionType(NetworkSessionType sessionType)
        {
            return sessionType != NetworkSessionType.Local && sessionType != NetworkSessionType.SystemLink;
        }

        /// <summary>
        /// The signed-in gamers who take part: on LIVE only the gamer on the pad that asked,
        /// since the others may lack LIVE profiles; locally and on system link every signed-in
        /// gamer on this machine.
        /// </summary>
        public static IEnumerable<SignedInGamer> ChooseGamers(NetworkSessionType sessionType, PlayerIndex playerIndex)
        {
            List<SignedInGamer> gamers = new List<SignedInGamer>();
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
            {
                if (IsOnlineSessionType(sessionType) && i != playerIndex)
                    continue;

                SignedInGamer gamer = SignedInGamer.SignedInGamers[i];
                if (gamer != null)
                    gamers.Add(gamer);
            }
            return gamers;
        }
    }
}
