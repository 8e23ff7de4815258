/*
 * Settings screen whose sound, music, tutorial and controller values are serializable fields; its
 * node, buttons and menu are not serialized. The constructor calls Initialize, which builds five
 * buttons on a hidden node. Show refreshes the captions and reveals the screen. Each click handler
 * acts only while the node is visible: it flips one setting, applies any side effect and calls
 * SetButtonCaptions, which redraws every button. Back hides the screen, shows Menu and saves the
 * whole object through GameController.SaveObject, so Menu must be set before Back is pressed.
 */
using System;
using CocosSharp;
using Microsoft.Xna.Framework.Input;
using Minecolony.Entities.GameEntities;
using Minecolony.Utils;

namespace Minecolony.Entities.UI
{
    [Serializable]
    public class Options
    {
        #region Fields

        /// <summary>
        /// Backing field for Node, filled on first access.
        /// </summary>
        [NonSerialized]
        CCNode node;

        /// <summary>
        /// Buttons are rebuilt by Initialize rather than saved with the settings.
        /// </summary>
        [NonSerialized]
        Button soundsButton, musicButton, tutorialButton, controllerButton, backButton;

        /// <summary>
        /// Assigned outside this class; Back makes it visible again.
        /// </summary>
        [NonSerialized]
        public CCMenu Menu;

        #endregion

        #region Auto-props

        /// <summary>
        /// These public fields are the persisted settings; the three flags start true.
        /// </summary>
        public bool SoundEffects = true;
        public bool Music = true;
        public bool TutorialEnabled = true;

        public ControllerType ControllerType;

        #endregion

        #region Properties

        public CCNode Node
        {
            get
            {
                if (node == null)
                    node = new CCNode();

                return node;
            }
        }

        #endregion

        #region Constructors

        public Options()
        {
            Initialize();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Hides this screen before saving, so the saved values are the ones the user left on
        /// screen.
        /// </summary>
        internal void BackButton_Click(object sender, EventArgs e)
        {
            if (Node.Visible)
            {
                Menu.Visible = true;
                Node.Visible = false;

                GameController.SaveObject(this, GConst.OptionsFile);
            }
        }

        /// <summary>
        /// Turning music on starts the menu track; turning it off stops whatever is playing.
        /// </summary>
        void MusicButton_Click(object sender, EventArgs e)
        {
            if (Node.Visible)
            {
                Music = !Music;

                if (Music)
                    MC.Curr.PlayMusic("Jahzzar_-_06_-_Going_to", 1, true);
                else
                    MC.Curr.StopMusic();

                SetButtonCaptions();
            }
        }

        /// <summary>
        /// A pop plays only when sounds are switched on, as feedback; switching off is silent.
        /// </summary>
        void SoundsButton_Click(object sender, EventArgs e)
        {
            if (Node.Visible)
            {
                SoundEffects = !SoundEffects;

                if (SoundEffects)
                    MC.Curr.PlaySound("mypop", 1);

                SetButtonCaptions();
            }
        }

        /// <summary>
        /// If ControllerType is neither DPad nor Standard, the controller caption is left
        /// unchanged. All five buttons, including Back whose caption never changes, are redrawn so
        /// the new captions take effect.
        /// </summary>
        public void SetButtonCaptions()
        {
            if (SoundEffects)
                soundsButton.Caption = "Sounds On";
            else
                soundsButton.Caption = "Sounds Off";

            if (Music)
                musicButton.Caption = "Music On";
            else
                musicButton.Caption = "Music Off";

            if (TutorialEnabled)
                tutorialButton.Caption = "Tutorial On";
            else
                tutorialButton.Caption = "Tutorial Off";

            if (ControllerType == ControllerType.DPad)
            {
                controllerButton.Caption= "Controller: DPad";
            }
            else if (ControllerType == ControllerType.Standard)
            {
                controllerButton.Caption = "Controller: Screen";
            }

            soundsButton.Draw();
            musicButton.Draw();
            tutorialButton.Draw();
            controllerButton.Draw();
            backButton.Draw();
        }

        /// <summary>
        /// Captions are refreshed first so they match field values that may have changed since
        /// Initialize, such as values loaded from file.
        /// </summary>
        public void Show()
        {
            SetButtonCaptions();
            Node.Visible = true;
        }

        /// <summary>
        /// The screen starts hidden and 20 units lower. Sounds and Music share the top row at y
        /// 162, Tutorial is centered at (235,108) and Back at (235,54). z 99999 puts the buttons
        /// above the node's other children.
        /// </summary>
        internal void Initialize()
        {
            Node.Visible = false;
            Node.PositionY = -20;

            soundsButton = new Button("Sounds On", 155, 48, 22);
            soundsButton.Click += new ClickEventHandler(SoundsButton_Click);
            soundsButton.Node.Position = new CCPoint(145, 162);
            Node.AddChild(soundsButton.Node, 99999);

            musicButton = new Button("Music On", 155, 48, 22);
            musicButton.Click += new ClickEventHandler(MusicButton_Click);
            musicButton.Node.Position = new CCPoint(325, 162);
            Node.AddChild(musicButton.Node, 99999);

            tutorialButton = new Button("Tutorial On", 155, 48, 22);
            tutorialButton.Click += new ClickEventHandler(TutorialButton_Click);
            tutorialButton.Node.Position = new CCPoint(235, 108);
            Node.AddChild(tutorialButton.Node, 99999);

            controllerButton = new Button("Controller: DPad", 155, 48, 22);
            controllerButton.Click += new ClickEventHandler(ControllerButton_Click);
            // The controller toggle is built, wired and positioned, but hidden.
            controllerButton.Node.Visible = false;
            controllerButton.Node.Position = new CCPoint(325, 108);
            Node.AddChild(controllerButton.Node, 99999);

            backButton = new Button("Back", 155, 48, 22);
            backButton.Click += new ClickEventHandler(BackButton_Click);
            backButton.Node.Position = new CCPoint(235, 54);
            Node.AddChild(backButton.Node, 99999);

            // Replaces the constructor captions with ones that match the current field values.
            SetButtonCaptions();
        }

        /// <summary>
        /// Toggles between the two types; any other value becomes DPad.
        /// </summary>
        void ControllerButton_Click(object sender, EventArgs e)
        {
            if (Node.Visible)
            {
                if (ControllerType == ControllerType.DPad)
                {
                    ControllerType = ControllerType.Standard;
                }
                else
                {
                    ControllerType = ControllerType.DPad;
                }

                SetButtonCaptions();
            }
        }
        
        /// <summary>
        /// Only the flag and caption change here; nothing else in this class reads TutorialEnabled.
        /// </summary>
        void TutorialButton_Click(object sender, EventArgs e)
        {
            if (Node.Visible)
            {
                TutorialEnabled = !TutorialEnabled;

                SetButtonCaptions();
            }
        }

        #endregion
    }
}
