/*
 * Modal dialogs built on ButtonDialog. MessageBox turns its choice strings into buttons and wraps
 * its message to the inner width. On a click it raises Selected with an MbMessage as sender, which
 * carries the button text and a Close method for the box. Static factories build OK, Yes/No and
 * quit boxes, and only OK boxes close themselves when a choice is made. DeleteDialog asks Yes/No
 * and, on Yes, runs either an in-memory delete action or a storage-container delete, while
 * MemoryUnitFailureMessageBox exits on any click.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Prilerel.Screens.Menu
{
    public class MbMessage
    {
        public MessageBox Screen { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Compares against the exact button text, so it is true only for the "Yes" choice created
        /// by the factories and DeleteDialog.
        /// </summary>
        public bool IsYes { get { return Text == "Yes"; } }

        public void Close()
        {
            // A second call does nothing, because Screen is cleared after the first exit.
            if (Screen == null) return;
            Screen.ExitScreen();
            Screen = null;
        }
    }

    public class MessageBox : ButtonDialog
    {
        #region Fields

        readonly string[] _buttonChoices;

        readonly StringBuilder _message;
        Vector2 _messagePosition;
        public bool OwnerlessMessageBox { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Event raised when the user selects one of the message box options.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Selected;

        #endregion

        #region Initialization


        /// <summary>
        /// Constructs a new message box with the specified title and message.
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="message">Message</param>
        /// <param name="choices">Choices</param>
        public MessageBox(string title, string message, string[] choices, int position) : base(title)
        {
            _buttonChoices = choices;
            _message = new StringBuilder(message);
            // The factory overloads that take no position pass -1 here.
            YPosition = position;
            Font = LookAndFeel.MessageBoxFont;
        }


        /// <summary>
        /// Loads graphics content for this message box.
        /// </summary>
        public override void LoadContent()
        {
            // Add the choice buttons
            if (_buttonChoices != null)
            {
                foreach (string str in _buttonChoices)
                {
                    Button b = AddButton(str);
                    // Unsubscribes the current Selected handlers from the button's OnSelected.
                    // Selected is raised from HandleClick instead, where the sender is an
                    // MbMessage.
                    b.OnSelected -= Selected;
                }
            }

            base.LoadContent();
            // The message is wrapped to 10 pixels less than the inner width, then centered
            // horizontally at the top of the inner area.
            WordWrapper.WrapText(Font, _message, InnerBounds.Width - 10, GameScreen.Scale);
            _messagePosition = new Vector2(CenterHorizontal(_message), InnerBounds.Y);
        }

        protected override void LayoutMenu()
        {
            // With no buttons there is nothing to lay out, and MenuEntries[0] below would throw.
            if (MenuEntries.Count == 0)
            {
                return;
            }
            // Pushes the buttons to the bottom: each takes its height plus 16, and one more 16 is
            // kept. E.g. an inner height of 300 with two 40-high buttons gives 300 - (56*2 + 16) =
            // 172.
            ButtonOffset = (int)(InnerBounds.Height - ((MenuEntries[0].Height + 16f) * MenuEntries.Count + 16f));
            base.LayoutMenu();
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Responds to user input, accepting or cancelling the message box.
        /// </summary>
        public override void HandleClick(Button button)
        {
            // A PlayerIndexEventArgs needs a controlling player, so without one the click is
            // dropped, and only an ownerless box closes.
            if (ControllingPlayer == null)
            {
                if (OwnerlessMessageBox) ExitScreen();
                return;
            }
            
            if (button != null && Selected != null)
            {
                var args = new MbMessage
                {
                    Screen = this,
                    Text = button.Text
                };
                // The sender is the MbMessage, not this screen; handlers cast it to read the
                // choice and to call Close.
                Selected(args, new PlayerIndexEventArgs(ControllingPlayer.Value));
            }
        }

        #endregion

        #region Draw
        protected override void DrawScreen(GameTime gameTime)
        {
            base.DrawScreen(gameTime);
            SpriteBatch.DrawString(Font, _message, _messagePosition, Color.White * TransitionAlpha, 0, Vector2.Zero, GameScreen.Scale, SpriteEffects.None, 0);
        }
        #endregion

        #region Helper Methods
        public static MessageBox Create(string title, string message, MessageType messageType, int offset)
        {
            string[] choices;
            // Any type other than YesNo gets a single OK button.
            if (messageType == MessageType.YesNo) choices = new[]{"Yes", "No"};
            else choices = new[] { "OK" };

            MessageBox msgBox = new MessageBox(title, message, choices, offset);
            // Yes/No boxes stay open until a handler calls Close on the MbMessage or exits the
            // screen.
            if (messageType == MessageType.Ok)
                msgBox.Selected += (o, i) => msgBox.ExitScreen();
            return msgBox;
        }
        #region Static Methods
        public static MessageBox CreateOk(string message)
        {
            return Create(null, message, MessageType.Ok, -1);
        }
        public static MessageBox CreateOk(string message, int position)
        {
            return Create(null, message, MessageType.Ok, position);
        }
        public static MessageBox CreateOk(string title, string message, int position)
        {
            return Create(title, message, MessageType.Ok, position);
        }
        public static MessageBox CreateConfirm(string message, int position)
        {
            return CreateConfirm(null, message, position);
        }
        public static MessageBox CreateConfirm(string title, string message, int position)
        {
            return Create(title, message, MessageType.YesNo, position);
        }

        public static MessageBox Quit(int position)
        {
            MessageBox msg = Create("QUIT", "Are you sure you want to quit this game?", MessageType.YesNo, position);
            // Initial focus goes to the "No" button, matched by its text.
            msg.DefaultSelection = "No";
            return msg;
        }
        public static MessageBox MemoryUnitFailure(int position)
        {
            return new MemoryUnitFailureMessageBox(position);
        }
        #region MemoryUnitFailureMessageBox Class
        public class MemoryUnitFailureMessageBox : MessageBox
        {
            public MemoryUnitFailureMessageBox(int yPosition)
                : base("Memory Unit Failure", "Memory unit was disconnected,        exiting Game.", new[] { "OK" }, yPosition)
            {
            }
            /// <summary>
            /// Exits on any click without raising Selected.
            /// </summary>
            public override void HandleClick(Button button)
            {
                ExitScreen();
            }
        }
        #endregion
        #endregion
        #endregion
    }
    public class DeleteDialog : MessageBox
    {
        public Action OnDelete { get; set; }
        public Func<IO.StorageContainerIO, bool> OnFileDelete { get; set; }

        public DeleteDialog(string message) : this("DELETE", message)
        {
        }
        
        public DeleteDialog(string title, string message) : base(title, message, new[] { "Yes", "No" }, -1)
        {
            // Focus starts on "No", and the dialog answers its own Selected event.
            DefaultSelection = "No";
            Selected += ChoiceSelected;
        }

        private void ChoiceSelected(object sender, PlayerIndexEventArgs e)
        {
            var response = sender as MbMessage;
            if (response == null) return;
            // Unsubscribing before acting means a second click cannot run the delete again.
            Selected -= ChoiceSelected;
            if(response.IsYes)
            {
                // OnDelete takes priority when both are set. OnFileDelete goes to
                // UseStorageContainer together with DeleteCallBack, whose second parameter is cast
                // back to that same Func type.
                if (OnDelete != null)
                    OnDelete();
                else if(OnFileDelete != null)
                    IO.StorageContainerIO.UseStorageContainer(DeleteCallBack, OnFileDelete);
            }
            // The box closes whatever the answer.
            response.Close();
        }

        private bool DeleteCallBack(IO.StorageContainerIO sc, object deleteFunc)
        {
            // A null container returns false without calling the delete function.
            if (sc == null) return false;
            try
            {
                var deletefile = deleteFunc as Func<IO.StorageContainerIO, bool>;
                if(deletefile!= null)
                    return deletefile(sc);
            }
            catch (Exception e)
            {
                // A throwing delete is logged, reported through DisplayOk at this dialog's
                // YPosition, and returns false. A deleteFunc of the wrong type also returns false.
                Logger.Log(e);
                DisplayOk("DELETE ERROR", "Deletion failed.", YPosition);
                return false;
            }
            return false;
        }
    }

}
