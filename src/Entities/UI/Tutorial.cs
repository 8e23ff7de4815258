/*
 * A modal tutorial panel that walks through a fixed chain of steps linked by NextStepName, from
 * Start to End. Activity runs every frame and shows the current step once the timer passes one
 * second and the tutorial option is on. Showing a step pauses gameplay. OK hides the panel and
 * resumes play so the player can try the action. Game code then calls CompleteStep, which sets a
 * flag that Activity uses to move on after a short delay. Exit, and OK on the final step, turn the
 * tutorial option off.
 */
using CocosSharp;
using Minecolony.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Minecolony.Entities.UI
{
    public class Tutorial
    {
        [NonSerialized]
        private CCDrawNode drawNode = new CCDrawNode();
        [NonSerialized]
        private CCNode node;
        [NonSerialized]
        private CCEventListenerTouchAllAtOnce touchListener;
        [NonSerialized]
        private CCLabel label;
        [NonSerialized]
        Button okButton;
        [NonSerialized]
        Button exitButton;
        /// <summary>
        /// Used to find the entry in steps by StepName. No entry is added for Finish.
        /// </summary>
        public TutorialStepName CurrentStep;
        /// <summary>
        /// Set by CompleteStep and cleared by Activity, which then calls NextStep.
        /// </summary>
        private bool goToNextStep = false;
        /// <summary>
        /// Counts up while the tutorial is unfinished. OK and CompleteStep reset it, and Activity
        /// waits for it to pass 1 before showing or advancing.
        /// </summary>
        public float TutorialTimer = 0f;
        /// <summary>
        /// Makes sure the first step is shown only once by Activity.
        /// </summary>
        private bool tutorialStarted = false;

        private List<TutorialStep> steps = new List<TutorialStep>();

        public Tutorial()
        {
            Node.PositionX = 50;
            Node.PositionY = 50;

            // A semi-transparent dark rectangle with a white border that sits behind the text and
            // buttons.
            drawNode.DrawRect(new CCRect(-10, 40, 525, 230), new CCColor4B(40, 40, 40, 160), 1, new CCColor4B(255, 255, 255, 255));
            Node.AddChild(drawNode);

            // The panel stays hidden until Activity first shows a step.
            Node.Visible = false;


            label = MC.Curr.GetLabel("", 21);
            label.IsAntialiased = true;
            // Text wraps by word within a 420 by 252 box and is centered.
            label.Dimensions = new CCSize(420, 252);
            label.LineBreak = CCLabelLineBreak.Word;
            label.HorizontalAlignment = CCTextAlignment.Center;
            label.PositionX = 250;
            label.PositionY = 130;
            Node.AddChild(label, 101);

            touchListener = new CCEventListenerTouchAllAtOnce();
            touchListener.OnTouchesBegan = HandleTouchesBegan;
            Node.AddEventListener(touchListener);

            // Buttons start hidden with empty captions. ShowMessage gives them text and makes them
            // visible.
            okButton = new Button("", 150, 48, 22);
            okButton.Click += OkButton_Click;
            okButton.Node.Position = new CCPoint(120, 50);
            okButton.Node.Visible = false;
            Node.AddChild(okButton.Node);

            exitButton = new Button("", 150, 48, 22);
            exitButton.Click += ExitButton_Click;
            exitButton.Node.Position = new CCPoint(280, 50);
            exitButton.Node.Visible = false;
            Node.AddChild(exitButton.Node);

            // The Start step is the only one where OK moves straight to the next step without
            // hiding the panel.
            steps.Add(new TutorialStep() { StepName = TutorialStepName.Start, OkButtonText = "OK", ExitButtonText = "No", NextStepName = TutorialStepName.Moving,
                Text = "Welcome to MineColony!\r\n\r\nPlease note that this is early access version and is not feature complete. Do you want to play tutorial?\r\n"
            });

            steps.Add(new TutorialStep() { StepName = TutorialStepName.Moving, OkButtonText = "Try it", ExitButtonText ="Skip tutorial", NextStepName = TutorialStepName.Jumping,
                 Text = "You can move by simply holding your finger on the left D-Pad. The character will move left or right depending on touch location. Try moving your character."
            });
            steps.Add(new TutorialStep() { StepName = TutorialStepName.Jumping, OkButtonText = "Try it", ExitButtonText ="Skip tutorial", NextStepName = TutorialStepName.Zooming,
                 Text = "Nice! Now try jumping by holding your finger on upper part of left D-Pad."
            });

            steps.Add(new TutorialStep() { StepName = TutorialStepName.Zooming, OkButtonText = "Try it", ExitButtonText = "Skip tutorial", NextStepName = TutorialStepName.Digging,
                Text = "You can zoom in and out by using pinch gesture on screen. Try to zoom in."
            });

            steps.Add(new TutorialStep() { StepName = TutorialStepName.Digging, OkButtonText = "Try it", ExitButtonText = "Skip tutorial", NextStepName = TutorialStepName.Chopping,
                Text = "Great! You can harvest resources by punching them or using appropriate tool. Just move close to the tile you want to dig and use right D-Pad to specify punch direction. Try dig out some grass."
            });

            steps.Add(new TutorialStep() { StepName = TutorialStepName.Chopping, OkButtonText = "Try it", ExitButtonText = "Skip tutorial", NextStepName = TutorialStepName.Crafting,
                Text = "Now try chopping the nearest tree by punching the trunk. Without tools it will take some time."
            });

            steps.Add(new TutorialStep() { StepName = TutorialStepName.Crafting, OkButtonText = "Try it", ExitButtonText = "Skip tutorial", NextStepName = TutorialStepName.Sticks,
                Text = "Great! Now that you have some resources it is time for some crafting. Tap on hammer in the inventory, then select trunk and put it in crafting slot. Then tap 'Craft' button to create planks."
            });

            steps.Add(new TutorialStep() { StepName = TutorialStepName.Sticks, OkButtonText = "Try it", ExitButtonText = "Skip tutorial", NextStepName = TutorialStepName.PickAxe,
                Text = "Good job! Now let's make tools shall we? First we need some sticks. Tap on hammer and put plank in crafting slot, then tap on 'Craft' button."
            });
            steps.Add(new TutorialStep() { StepName = TutorialStepName.PickAxe, OkButtonText = "Try it", ExitButtonText = "Skip tutorial", NextStepName = TutorialStepName.Build,
                Text = "To make a pickaxe we need to mine the stone. You can check available recipes in crafting menu by tapping the 'Recipes' button. Check the ingridients for pickaxe and try crafting it by putting the items into correct slots."
            });

            steps.Add(new TutorialStep() { StepName = TutorialStepName.Build, OkButtonText = "Try it", ExitButtonText = "Skip tutorial", NextStepName = TutorialStepName.BuildInBackground,
                Text = "Now let's try to build some house. Tap the orange pickaxe on the top right corner. It will change to building mode. Now you can place blocks by selecting them from inventory and tapping on tile near the character."
            });
            steps.Add(new TutorialStep() { StepName = TutorialStepName.BuildInBackground, OkButtonText = "Try it", ExitButtonText = "Skip tutorial", NextStepName = TutorialStepName.Attach,
                 Text = "You can also place blocks in background. To do so select plank in the inventory and then tap on the plank you placed in previous step. It will create wall in the background."
            });
            steps.Add(new TutorialStep() { StepName = TutorialStepName.Attach, OkButtonText = "Try it", ExitButtonText = "Skip tutorial", NextStepName = TutorialStepName.End,
                Text = "Great, you can use walls to attach torches. Try to craft one torch using stick and coal, then try to attach torch to the wall."
            });

            // The empty Exit text hides the Exit button on this step. OK here ends the tutorial
            // directly instead of using NextStepName.
            steps.Add(new TutorialStep()
            {
                StepName = TutorialStepName.End,
                OkButtonText = "Play the game", ExitButtonText = "", NextStepName = TutorialStepName.Finish,
                Text = "Rome wasn't built in a day they say but on the other hand sky is the limit... well literally in this case ;) Have fun in discovering the world of MineColony!"
            });

            // Runs Activity every frame for as long as the node is scheduled.
            Node.Schedule(Activity);
        }

        public CCNode Node
        {
            // Creates the node on first access. The constructor relies on this, since the field
            // has no initializer.
            get {
                if (node == null)
                    node = new CCNode();
                return node;
            }
        }

        private void Activity(float seconds)
        {
            try
            {
                // Once CurrentStep is Finish, the timer stops and the panel is kept hidden.
                if(CurrentStep != TutorialStepName.Finish)
                {
                    TutorialTimer += seconds;

                    if (!tutorialStarted && MC.Curr.Options.TutorialEnabled && TutorialTimer > 1f)
                    {
                        Node.Visible = true;
                        tutorialStarted = true;
                        DisplayCurrentStep();
                    }

                    // Advancing waits for the timer to pass 1 after CompleteStep reset it. For
                    // Chopping, which resets to -3, that is about 4 seconds instead of about 1.
                    if(TutorialTimer > 1f && goToNextStep)
                    {
                        goToNextStep = false;
                        NextStep();
                    }

                }
                else
                {
                    Node.Visible = false;
                }
            }
            catch(Exception ex)
            {
                MC.Curr.ShowException(ex);
            }
        }

        private void DisplayCurrentStep()
        {
            // Gameplay stays paused while a step message is on screen. OK or Exit resumes it.
            GameController.Scene.GamePlaying = false;
            var step = steps.FirstOrDefault(s => s.StepName == CurrentStep);
            ShowMessage(step.Text, step.OkButtonText, step.ExitButtonText);
        }

        private void ExitButton_Click(object sender, EventArgs e)
        {
            // Clicks are ignored while the panel is hidden or during the first second of the
            // timer.
            if(Node.Visible && TutorialTimer > 1f)
            {
                Node.Visible = false;
                MC.Curr.Options.TutorialEnabled = false;
                GameController.Scene.GamePlaying = true;
                // tutorialStarted is cleared, but the option is now off, so Activity does not show
                // the panel again.
                tutorialStarted = false;
            }
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            if (Node.Visible)
            {
                if(CurrentStep == TutorialStepName.Start)
                {
                    // The panel stays up and the next step is shown at once, so play stays paused.
                    NextStep();
                }
                else if(CurrentStep == TutorialStepName.End)
                {
                    // The option is turned off and play resumes, while CurrentStep stays at End.
                    TutorialTimer = 0;
                    MC.Curr.Options.TutorialEnabled = false;
                    Node.Visible = false;
                    GameController.Scene.GamePlaying = true;
                }
                else
                {
                    // The panel is hidden so the player can carry out the step. The step is shown
                    // again, advanced, only after CompleteStep is called.
                    TutorialTimer = 0;
                    Node.Visible = false;
                    GameController.Scene.GamePlaying = true;
                }

            }
        }

        private void ShowMessage(string text, string okButtonText, string exitButtonText)
        {
            label.Text = text;

            // A null or empty caption hides the button. The End step uses this for Exit.
            if (!string.IsNullOrEmpty(okButtonText))
            {
                okButton.Node.Visible = true;
                okButton.Caption = okButtonText;
                // Drawn again after the caption changes.
                okButton.Draw();
            }
            else
            {
                okButton.Node.Visible = false;
            }

            if (!string.IsNullOrEmpty(exitButtonText))
            {
                exitButton.Node.Visible = true;
                exitButton.Caption = exitButtonText;
                exitButton.Draw();
            }
            else
            {
                exitButton.Node.Visible = false;
            }
        }

        private void HandleTouchesBegan(List<CCTouch> touches, CCEvent touchEvent)
        {
            try
            {
                if (Node.Visible)
                {
                    
                }
            }
            catch (Exception ex)
            {
                // Exceptions here are logged, not shown to the player.
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// One tutorial screen: its message, its two button captions, and the step that follows it.
        /// </summary>
        private class TutorialStep
        {
            public TutorialStepName StepName;
            public string Text;
            public string OkButtonText;
            public string ExitButtonText;
            public TutorialStepName NextStepName;
        }

        internal void NextStep()
        {
            // Does nothing while the tutorial option is off.
            if(MC.Curr.Options.TutorialEnabled)
            {
                Node.Visible = true;
                var step = steps.FirstOrDefault(s => s.StepName == CurrentStep);

                // If no entry matches CurrentStep, nothing moves on, but the panel has already
                // been made visible.
                if(step != null)
                {
                    CurrentStep = step.NextStepName;
                    DisplayCurrentStep();
                }
            }
        }

        /// <summary>
        /// Called by game code when the player performs a step's action. It reads the current step
        /// from MC.Curr.Tutorial, but sets the timer and flag on this instance.
        /// </summary>
        internal void CompleteStep(TutorialStepName step)
        {
            bool enabled = MC.Curr.Options.TutorialEnabled;
            TutorialStepName current = MC.Curr.Tutorial.CurrentStep;
            bool correct = current == step;

            // A completion that does not match the current step, or that arrives while the
            // tutorial is off, is ignored. So repeating an earlier action never skips ahead.
            if (enabled && correct)
            {
                // The -3 start makes Activity wait about 4 seconds before showing the step after
                // Chopping.
                if(current == TutorialStepName.Chopping)
                    TutorialTimer = -3;
                else
                    TutorialTimer = 0;

                goToNextStep = true;
            }
        }
    }
}
