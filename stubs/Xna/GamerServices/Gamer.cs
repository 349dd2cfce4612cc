// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.GamerServices Gamer, SignedInGamer,
// SignedInGamerCollection, GameDefaults, GamerPrivileges, GamerProfile and ControllerSensitivity (headless: one
// profile signed in on pad One, not on Live; written from the game's calls).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>The profile's stick sensitivity setting.</summary>
    public enum ControllerSensitivity
    {
        /// <summary>Low.</summary>
        Low,
        /// <summary>Medium.</summary>
        Medium,
        /// <summary>High.</summary>
        High,
        /// <summary>Not in XNA: the game's own code names it.</summary>
        Standard
    }

    /// <summary>
    /// A player with a gamertag.
    /// </summary>
    public abstract class Gamer
    {
        // One profile, signed in on pad One under the machine's user name.
        private static readonly SignedInGamerCollection s_SignedIn =
            new SignedInGamerCollection(new SignedInGamer[] { new SignedInGamer(PlayerIndex.One, Environment.UserName) });

        internal Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        /// <summary>The gamer's name.</summary>
        public string Gamertag { get; private set; }

        /// <summary>The game's own data for this gamer.</summary>
        public object Tag { get; set; }

        /// <summary>The profiles signed in on this machine.</summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get { return s_SignedIn; }
        }
    }

    /// <summary>
    /// A profile signed in on one of the pads.
    /// </summary>
    public sealed class SignedInGamer : Gamer
    {
        internal SignedInGamer(PlayerIndex playerIndex, string gamertag)
            : base(gamertag)
        {
            PlayerIndex = playerIndex;
            GameDefaults = new GameDefaults();
            Privileges = new GamerPrivileges();
        }

        /// <summary>The pad the profile is signed in on.</summary>
        public PlayerIndex PlayerIndex { get; private set; }

        /// <summary>The profile's game settings.</summary>
        public GameDefaults GameDefaults { get; private set; }

        /// <summary>What the profile may do on Live.</summary>
        public GamerPrivileges Privileges { get; private set; }

        /// <summary>Whether the profile is signed in to Live; never here.</summary>
        public bool IsSignedInToLive
        {
            get { return false; }
        }

        /// <summary>Reads the profile's public data.</summary>
        public GamerProfile GetProfile()
        {
            return new GamerProfile();
        }
    }

    /// <summary>
    /// A profile's public data.
    /// </summary>
    public sealed class GamerProfile
    {
        internal GamerProfile()
        {
        }

        /// <summary>The profile's picture: none (null), as there is no graphics device here to hold one.</summary>
        public Texture2D GamerPicture
        {
            get { return null; }
        }
    }

    /// <summary>
    /// The signed-in profiles.
    /// </summary>
    public sealed class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> gamers)
            : base(gamers)
        {
        }

        /// <summary>The profile signed in on a pad, or null when nobody is signed in there.</summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in this)
                {
                    if (gamer.PlayerIndex == index)
                    {
                        return gamer;
                    }
                }
                return null;
            }
        }
    }

    /// <summary>
    /// A profile's game settings: not inverted, Medium sensitivity.
    /// </summary>
    public sealed class GameDefaults
    {
        internal GameDefaults()
        {
        }

        /// <summary>Whether looking up and down is inverted.</summary>
        public bool InvertYAxis
        {
            get { return false; }
        }

        /// <summary>The stick sensitivity.</summary>
        public ControllerSensitivity ControllerSensitivity
        {
            get { return ControllerSensitivity.Medium; }
        }
    }

    /// <summary>
    /// What a profile may do on Live: nothing, as it is not on Live.
    /// </summary>
    public sealed class GamerPrivileges
    {
        internal GamerPrivileges()
        {
        }

        /// <summary>Whether the profile may play online sessions.</summary>
        public bool AllowOnlineSessions
        {
            get { return false; }
        }
    }
}
