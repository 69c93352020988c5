/*
 * Edits the object instances of a CollageBackground's layers from the keyboard, and writes them to
 * or reads them from the auto-named "bg" file. ProcessInput handles one frame: save, load and
 * close end the frame at once. Otherwise it scrolls the camera, changes layer, applies or inserts
 * samples and then edits the selected instance, calling Optimize on the background after each
 * structural change. mLayerIndex and mInstanceIndex pick what is edited and are reset on layer
 * change and load. DrawHud shows the selection, the next sample and a help text built from the key
 * fields.
 */
using System;
using System.IO;
using IxnoNix.Core;
using IxnoNix.Framework;
using IxnoNix.Framework.Utils;
using BeatEmUpGame.Data;
using Shortcut = IxnoNix.Framework.Keyboard.Shortcut;

namespace BeatEmUpGame.Tools
{
    /// <summary>
    /// Loads the background of the current stage ([bg].xml) and edits the object instances of its layers.
    /// </summary>
    public class BackgroundEditor
    {
        /// <summary>
        /// Public so the bindings can be changed; the help text in DrawHud is built from these
        /// fields, so it follows any rebinding.
        /// </summary>
        public Key KeyLayerNext = Key.PageDown;
        public Key KeyLayerPrevious = Key.PageUp;
        public Key KeyInstanceNext = Key.Tab;
        public Key KeyInstanceAdd = Key.Insert;
        public Key KeyInstanceDelete = Key.Delete;
        public Key KeySampleNext = Key.S;
        public Key KeyParallaxLeft = Key.Numpad4;
        public Key KeyParallaxRight = Key.Numpad6;
        public Key KeyParallaxUp = Key.Numpad8;
        public Key KeyParallaxDown = Key.Numpad2;
        public Key KeyAlphaUp = Key.A;
        public Key KeyAlphaDown = Key.Z;
        public Key KeyBlendNext = Key.B;
        public Key KeyGroupNext = Key.G;
        public Key KeyScrollLeft = Key.J;
        public Key KeyScrollRight = Key.L;
        public Key KeyReverse = Key.LShift;
        public Key KeyClose = Key.Backspace;
        public Shortcut KeyDuplicate = Shortcut.Ctrl(Key.D);
        public Shortcut KeySave = Shortcut.Ctrl(Key.S);
        public Shortcut KeyLoad = Shortcut.Ctrl(Key.W);

        /// <summary>
        /// Editor view position; new instances are centred on it, and the scroll keys move it 4
        /// units a frame while held.
        /// </summary>
        public Coord2D Camera;

        private readonly CollageBackground mBackground;
        private readonly ImageFont mTitleFont;
        private readonly ImageFont mInfoFont;
        private readonly ImageFont mHelpFont;
        private int mLayerIndex;
        private int mInstanceIndex;
        /// <summary>
        /// Index into EditorNames of the sample that insert uses and that the sample key applies;
        /// Load does not reset it.
        /// </summary>
        private int mSampleIndex;
        private float mTime;

        public BackgroundEditor(CollageBackground aBackground, ImageFont aTitleFont, ImageFont aInfoFont, ImageFont aHelpFont, bool aAutoLoad)
        {
            mBackground = aBackground;
            mTitleFont = aTitleFont;
            mInfoFont = aInfoFont;
            mHelpFont = aHelpFont;
            // With aAutoLoad, the saved file, if there is one, is applied at once.
            if (aAutoLoad)
            {
                Load();
            }
        }

        public void Update(float aDelta)
        {
            mTime += aDelta;
        }

        /// <summary>
        /// Edits the selected instance; returns true when the editor closes.
        /// </summary>
        public bool ProcessInput(float aDelta)
        {
            // Close, save and load each return straight away, so no other key is handled in that
            // frame.
            if (Keyboard.IsPressed(KeyClose))
            {
                return true;
            }
            if (Keyboard.IsPressed(KeySave))
            {
                Save();
                return false;
            }
            if (Keyboard.IsPressed(KeyLoad))
            {
                Load();
                return false;
            }

            bool lReverse = Keyboard.IsDown(KeyReverse);
            // Holding the reverse key moves offsets 8 units instead of 1, and it makes the sample,
            // instance and group keys step backwards.
            int lStep = lReverse ? 8 : 1;
            if (Keyboard.IsDown(KeyScrollLeft))
            {
                Camera.X -= 4;
            }
            if (Keyboard.IsDown(KeyScrollRight))
            {
                Camera.X += 4;
            }
            if (Keyboard.IsPressed(KeyLayerNext))
            {
                mLayerIndex = (mLayerIndex + 1) % mBackground.LayerCount;
                mInstanceIndex = 0;
            }
            if (Keyboard.IsPressed(KeyLayerPrevious))
            {
                // Adding LayerCount - 1 steps back without going negative; with 3 layers, layer 0
                // goes to 2.
                mLayerIndex = (mLayerIndex + mBackground.LayerCount - 1) % mBackground.LayerCount;
                mInstanceIndex = 0;
            }

            CollageBackground.Layer lLayer = mBackground.GetLayer(mLayerIndex);
            // Guarded so the modulo below never divides by zero when the background has no editor
            // samples.
            if (Keyboard.IsPressed(KeySampleNext) && mBackground.EditorNames.Count > 0)
            {
                mSampleIndex = (mSampleIndex + (lReverse ? mBackground.EditorNames.Count - 1 : 1)) % mBackground.EditorNames.Count;
                if (lLayer.GetInstanceCount() > 0)
                {
                    // Applies the newly selected sample to the selected instance, if the layer has
                    // any.
                    lLayer.GetInstance(mInstanceIndex).SetSample(mBackground.GetSample(mBackground.EditorNames[mSampleIndex]));
                    mBackground.Optimize();
                }
            }
            if (Keyboard.IsPressed(KeyInstanceAdd) && mBackground.EditorNames.Count > 0)
            {
                // Inserts after the selected instance, or at 0 on an empty layer, and selects the
                // new one.
                mInstanceIndex = lLayer.GetInstanceCount() == 0 ? 0 : mInstanceIndex + 1;
                CollageBackground.ObjectInstance lNew = lLayer.InsertInstance(mInstanceIndex, mBackground.EditorNames[mSampleIndex]);
                // Centred on the visible screen: camera position plus half the screen size.
                lNew.Offset = new Coord2D(Camera.X + mBackground.ScreenSize.X / 2, Camera.Y + mBackground.ScreenSize.Y / 2);
                mBackground.Optimize();
            }
            // Everything below needs a selected instance.
            if (lLayer.GetInstanceCount() == 0)
            {
                return false;
            }
            if (Keyboard.IsPressed(KeyInstanceNext))
            {
                mInstanceIndex = (mInstanceIndex + (lReverse ? lLayer.GetInstanceCount() - 1 : 1)) % lLayer.GetInstanceCount();
            }
            if (Keyboard.IsPressed(KeyDuplicate))
            {
                lLayer.DuplicateInstance(mInstanceIndex);
                mBackground.Optimize();
            }
            if (Keyboard.IsPressed(KeyInstanceDelete))
            {
                lLayer.RemoveInstance(mInstanceIndex);
                // Keeps the selection on the next instance, or on the new last one; on an emptied
                // layer Min gives -1 and Max brings it back to 0.
                mInstanceIndex = Math.Max(0, Math.Min(mInstanceIndex, lLayer.GetInstanceCount() - 1));
                mBackground.Optimize();
                // Returns before the edits below, which would read an instance that may no longer
                // exist.
                return false;
            }

            CollageBackground.ObjectInstance lInstance = lLayer.GetInstance(mInstanceIndex);
            // Arrow and numpad keys act once per press. Parallax steps by 5, and numpad up raises
            // Parallax.Y while the up arrow lowers Offset.Y.
            if (Keyboard.IsPressed(Key.Left)) { lInstance.Offset.X -= lStep; }
            if (Keyboard.IsPressed(Key.Right)) { lInstance.Offset.X += lStep; }
            if (Keyboard.IsPressed(Key.Up)) { lInstance.Offset.Y -= lStep; }
            if (Keyboard.IsPressed(Key.Down)) { lInstance.Offset.Y += lStep; }
            if (Keyboard.IsPressed(KeyParallaxLeft)) { lInstance.Parallax.X -= 5; }
            if (Keyboard.IsPressed(KeyParallaxRight)) { lInstance.Parallax.X += 5; }
            if (Keyboard.IsPressed(KeyParallaxUp)) { lInstance.Parallax.Y += 5; }
            if (Keyboard.IsPressed(KeyParallaxDown)) { lInstance.Parallax.Y -= 5; }
            // Alpha moves in steps of 16, clamped to the byte range; e.g. 250 + 16 = 266 becomes
            // 255.
            if (Keyboard.IsPressed(KeyAlphaUp)) { lInstance.Alpha = (byte)Math.Min(255, lInstance.Alpha + 16); }
            if (Keyboard.IsPressed(KeyAlphaDown)) { lInstance.Alpha = (byte)Math.Max(0, lInstance.Alpha - 16); }
            if (Keyboard.IsPressed(KeyBlendNext))
            {
                Array lModes = Enum.GetValues(typeof(BLEND_MODE));
                // Cycles through the values in the order Enum.GetValues returns them (by
                // underlying value) and wraps from the last to the first.
                lInstance.Blend = (BLEND_MODE)lModes.GetValue((Array.IndexOf(lModes, lInstance.Blend) + 1) % lModes.Length);
            }
            if (Keyboard.IsPressed(KeyGroupNext))
            {
                // Group indices wrap over the number of group controls, forwards or, with reverse
                // held, backwards.
                lInstance.GroupIndex = (lInstance.GroupIndex + (lReverse ? mBackground.GroupControls.Length - 1 : 1)) % mBackground.GroupControls.Length;
            }
            return false;
        }

        public void DrawHud(Painter g, float aAlpha, float aTimeValue, float aHudScale, Coord2D aOffset)
        {
            CollageBackground.Layer lLayer = mBackground.GetLayer(mLayerIndex);
            if (lLayer.GetInstanceCount() > 0)
            {
                lLayer.GetInstance(mInstanceIndex).DrawInfo(g, Camera, aAlpha, mInfoFont, aTimeValue, aHudScale, aOffset, mInstanceIndex, lLayer.GetInstanceCount());
            }
            // Shows (NONE) when there are no editor samples, since indexing EditorNames would fail
            // then.
            string lSample = mBackground.EditorNames.Count > 0 ? mBackground.EditorNames[mSampleIndex] : "(NONE)";
            Commands.DrawTextOnPanel(g, "BACKGROUND - LAYER " + (mLayerIndex + 1) + " of " + mBackground.LayerCount + ": " + lLayer.Name.ToUpperInvariant()
                + "\nNEW: " + lSample.ToUpperInvariant(), mTitleFont, App.Display.MainSurface.Width - 10, 10, Palette.DARK_BLUE, Palette.WHITE, Palette.WHITE, aAlpha * 0.95f, aAlpha, 1);

            string lHelp = KeyLayerPrevious + "/" + KeyLayerNext + ": LAYER, " + KeyInstanceNext + ": INSTANCE, " + KeySampleNext + ": SAMPLE, "
                + KeyInstanceAdd + "/" + KeyInstanceDelete + "/" + KeyDuplicate + ": ADD/DELETE/DUPLICATE\nARROWS: MOVE, NUMPAD: PARALLAX, "
                + KeyAlphaUp + "/" + KeyAlphaDown + ": ALPHA, " + KeyBlendNext + ": BLEND, " + KeyGroupNext + ": GROUP, "
                + KeyScrollLeft + "/" + KeyScrollRight + ": SCROLL\n" + KeySave + ": SAVE, " + KeyLoad + ": LOAD, " + KeyClose + ": CLOSE";
            Commands.DrawTextOnPanel(g, lHelp, mHelpFont, 10, App.Display.MainSurface.Height - 40, Palette.BLACK, Palette.DARK_GREEN, Palette.LIGHT_GREEN, aAlpha * 0.95f, aAlpha, -1);
        }

        private void Save()
        {
            // Writes the whole background from CreateXML to the same auto-named file that Load
            // reads.
            mBackground.CreateXML().Save(Commands.GetAutoFileName("bg"));
        }

        private void Load()
        {
            string lFile = Commands.GetAutoFileName("bg");
            if (File.Exists(lFile))
            {
                mBackground.ApplyXML(PathIndexer.GetXml(lFile));
            }
            // Selection goes back to the first layer and instance whether or not a file was
            // applied.
            mLayerIndex = 0;
            mInstanceIndex = 0;
        }
    }
}
