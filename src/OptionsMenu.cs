/*
 * Presents controller and music settings: three sensitivity entries, two look-inversion entries, a
 * music volume entry and Back. All of them except Back are held in static fields. SetSensitivity
 * and SetInvertY store the new value in the input state or the game settings, enable only the
 * entry that matches it, and move the selection onto that entry. The constructor seeds both
 * settings from the controlling gamer's profile, or from defaults when no gamer is signed in.
 * Music volume changes with left and right while its entry is selected, and its label is rebuilt
 * every update. Back leads to the main menu or back to the pause menu, depending on MainIsParent.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;

namespace Engine
{
    public class OptionsMenu : Menu
    {
        #region Fields

        /// <summary>
        /// These entries are static, so every OptionsMenu instance shares the same entry objects
        /// and their enabled state.
        /// </summary>
        static MenuEntry controllerLow = new MenuEntry("Sensitivity Low");
        static MenuEntry controllerMed = new MenuEntry("Sensitivity Medium");
        static MenuEntry controllerHi = new MenuEntry("Sensitivity High");
        static MenuEntry controllerYInverted = new MenuEntry("Look Inverted - Yes");
        static MenuEntry controllerYNormal = new MenuEntry("Look Inverted - No");

        static MenuEntry musicVolume = new MenuEntry("Music Volume");

        public static bool MainIsParent = false; // set flag for whether we came
        //into OptionsMenu from the MainMenu or the PauseMenu

        public static Texture2D backgroundTexture;
        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public OptionsMenu(Microsoft.Xna.Framework.Game game, string menuTitle) :
            base(game, menuTitle)
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            // Hook up menu event handlers.
            controllerLow.Selected += SetSensitivityMed;
            // Each sensitivity entry steps to the next level when chosen: Low to Medium, Medium to
            // High, High back to Low. Each look entry switches to the other value.
            controllerMed.Selected += SetSensitivityHi;
            controllerHi.Selected += SetSensitivityLow;
            controllerYInverted.Selected += SetYNormal;
            controllerYNormal.Selected += SetYInverted;
            musicVolume.Selected += MusicVolume;

            // Indices follow this add order: 0-2 sensitivity, 3-4 look inversion, 5 music volume,
            // 6 Back. Update, HandleInput and the Set methods depend on these indices.
            MenuEntries.Add(controllerLow);
            MenuEntries.Add(controllerMed);
            MenuEntries.Add(controllerHi);
            MenuEntries.Add(controllerYInverted);
            MenuEntries.Add(controllerYNormal);
            MenuEntries.Add(musicVolume);

            MenuEntry backMenuEntry = new MenuEntry(Resources.Back);
            backMenuEntry.Selected += BackToParent;
            MenuEntries.Add(backMenuEntry);
            // Starts from the controlling gamer's profile defaults when that gamer is signed in,
            // otherwise from non-inverted look and medium sensitivity.
            if (Gamer.SignedInGamers[EngineGame.controllingPlayer] != null)
            {
                SetInvertY(Gamer.SignedInGamers[EngineGame.controllingPlayer].GameDefaults.InvertYAxis);
                // SetSensitivity runs after SetInvertY, so the selection finally lands on a
                // sensitivity entry (0-2), not on a look entry.
                SetSensitivity(Gamer.SignedInGamers[EngineGame.controllingPlayer].GameDefaults.ControllerSensitivity);
            }

            else
            {
                SetInvertY(false);
                SetSensitivity(ControllerSensitivity.Medium);
            }
        }


        /// <summary>
        /// Load graphics content for the menu.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
        }

        /// <summary>
        /// Unload graphics content used by the menu.
        /// </summary>
        public override void UnloadContent()
        {
            content.Unload();
        }
        #endregion


        public override void Update(GameTime gameTime)
        {
            // Rebuilds the label from the volume fraction each frame. For example, 0.5 shows
            // "Music Volume  50%", and 0.4975 truncates to 49%.
            MenuEntries[5].Text = "Music Volume  " + ((int)(EngineGame.inGameMusicVolume * 100)).ToString() + "%";

            base.Update(gameTime);

            // Clears vibration on all four gamepads on every update of this menu.
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
            {
                GamePad.SetVibration(i, 0, 0);
            }
        }

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            base.HandleInput(input, gameTime);

            // Volume changes only while index 5, the music entry, is selected. Each left or right
            // push moves it by 0.005, which is half a percent, and SetInGameMusicVolume applies
            // the new value at once.
            if (SelectedEntry == 5)
            {

                if (input.IsMenuLeftPush(controllingPlayer))
                {
                    EngineGame.inGameMusicVolume -= 0.005f;
                    EngineGame.SetInGameMusicVolume(EngineGame.inGameMusicVolume);
                }

                else if (input.IsMenuRightPush(controllingPlayer))
                {
                    EngineGame.inGameMusicVolume += 0.005f;
                    EngineGame.SetInGameMusicVolume(EngineGame.inGameMusicVolume);
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        private void SetSensitivityLow(object sender, PlayerIndexEventArgs e)
        {
            SetSensitivity(ControllerSensitivity.Low);
        }

        private void SetSensitivityMed(object sender, PlayerIndexEventArgs e)
        {
            SetSensitivity(ControllerSensitivity.Medium);
        }

        private void SetSensitivityHi(object sender, PlayerIndexEventArgs e)
        {
            SetSensitivity(ControllerSensitivity.High);
        }

        private void SetYInverted(object sender, PlayerIndexEventArgs e)
        {
            SetInvertY(true);
        }

        private void SetYNormal(object sender, PlayerIndexEventArgs e)
        {
            SetInvertY(false);
        }

        private void MusicVolume(object sender, PlayerIndexEventArgs e)
        {
            //do nothing
        }

        /// <summary>
        /// Event handler for when the Back menu entry is selected.
        /// </summary>
        private void BackToParent(object sender, PlayerIndexEventArgs e)
        {
            //check if this was accessed from pause or main menu
            //because if it was the main menu, this menu will lose focus
            if (MainIsParent)
            {
                MenuMgr.MenuMoveTo(Menus.MainMenu);
            }
            //else we'll just close this menu and let the pause menu continue
            else
            {
                // On the pause path, the only action is to clear this static flag.
                PauseMenu.inOptionsMenu = false;
            }
        }

        /// <summary>
        /// invert the controls y-axis
        /// </summary>
        private void SetInvertY(bool invert)
        {
            // Only the entry matching the new value stays enabled, and the selection moves to it:
            // index 3 for inverted, index 4 for normal.
            if (invert == true)
            {
                controllerYInverted.IsEnabled = true;
                controllerYNormal.IsEnabled = false;
                EngineGame.GameSettings.GameInvertPitch = true;
                SelectedEntry = 3;
            }
            else
            {
                controllerYInverted.IsEnabled = false;
                controllerYNormal.IsEnabled = true;
                EngineGame.GameSettings.GameInvertPitch = false;
                SelectedEntry = 4;
            }
        }

        /// <summary>
        /// set the controller stick sensitivity
        /// </summary>
        private void SetSensitivity(ControllerSensitivity sensitivity)
        {
            // The level is recorded on the input state, which lets SetSelected reapply it later.
            // The matching stick sensitivity value is written in each branch below.
            input.sensitivitySetting = sensitivity;

            // Only the entry for the chosen level stays enabled and selected: High selects 2,
            // Medium selects 1, and any other value, including Low, selects 0.
            if (sensitivity == ControllerSensitivity.High)
            {
                controllerLow.IsEnabled = false;
                controllerMed.IsEnabled = false;

                controllerHi.IsEnabled = true;

                input.stickSensitivity = .815f;
                SelectedEntry = 2;

            }
            else if (sensitivity == ControllerSensitivity.Medium)
            {
                controllerLow.IsEnabled = false;
                controllerMed.IsEnabled = true;
                controllerHi.IsEnabled = false;

                input.stickSensitivity = .725f;
                SelectedEntry = 1;

            }
            else
            {
                controllerLow.IsEnabled = true;
                controllerMed.IsEnabled = false;
                controllerHi.IsEnabled = false;

                input.stickSensitivity = .550f;
                SelectedEntry = 0;

            }
        }

        /// <summary>
        /// Re-syncs the entries and selection from the stored inversion and sensitivity values, in
        /// the same order as the constructor, so the selection ends on a sensitivity entry.
        /// </summary>
        public void SetSelected()
        {
            SetInvertY(EngineGame.GameSettings.GameInvertPitch);

            SetSensitivity(input.sensitivitySetting);
        }
    }
}
