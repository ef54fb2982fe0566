/*
 * Helper methods for the partial Main script. The key handler runs only while NumberHackActive is
 * true; it sets one ButtonBool flag per numpad digit and edits the NumHackInput string. The
 * drawing wrappers issue the game's begin/component/end text and sprite commands, and the loaders
 * block the script until an asset is ready. saveOutfit copies the player's clothing slots 0 to 11
 * into the D0–D11 and T0–T11 fields, and setOutfit writes those fields back, so setOutfit only
 * restores a look after saveOutfit has filled them. AddDuffel and DelDuffel switch one clothing
 * slot, which one depending on the player model.
 */
using GTA;
using GTA.Native;
using System;
using System.Windows.Forms;

namespace Name {
    public partial class Main : Script {

        private void onKeyDown(object sender, KeyEventArgs e) {
            // When the number input is not active, every key is ignored and no flag or input
            // changes.
            if (!NumberHackActive) {
                return;
            }
            // Each digit key sets only its own flag, always to true, and several keys can set
            // flags before anything else reads them.
            if (e.KeyCode == Keys.NumPad0) {
                ButtonBool = true;
            }
            if (e.KeyCode == Keys.NumPad1) {
                ButtonBool1 = true;
            }
            if (e.KeyCode == Keys.NumPad2) {
                ButtonBool2 = true;
            }
            if (e.KeyCode == Keys.NumPad3) {
                ButtonBool3 = true;
            }
            if (e.KeyCode == Keys.NumPad4) {
                ButtonBool4 = true;
            }
            if (e.KeyCode == Keys.NumPad5) {
                ButtonBool5 = true;
            }
            if (e.KeyCode == Keys.NumPad6) {
                ButtonBool6 = true;
            }
            if (e.KeyCode == Keys.NumPad7) {
                ButtonBool7 = true;
            }
            if (e.KeyCode == Keys.NumPad8) {
                ButtonBool8 = true;
            }
            if (e.KeyCode == Keys.NumPad9) {
                ButtonBool9 = true;
            }
            // Keys.NumPad0 to NumPad9 are consecutive enum values, so the difference is the digit
            // itself. The int is then appended as text, not added numerically: with input "12",
            // NumPad7 gives 7 and the input becomes "127".
            if (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9) {
                NumHackInput += (int)(e.KeyCode - Keys.NumPad0);
            }
            // Backspace on empty input does nothing, so ButtonBoolBack stays unset and Remove is
            // never called with index -1; with "127" the last character goes and "12" is left.
            if (e.KeyCode == Keys.Back && NumHackInput.Length > 0) {
                ButtonBoolBack = true;
                NumHackInput = NumHackInput.Remove(NumHackInput.Length - 1);
            }
        }

        //method help
        private void DisplayHelpTextThisFrame(string text) {
            // The given string becomes the single component of the help text. The numbers passed
            // on the closing call are fixed for every message.
            Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP, new InputArgument[] { "STRING" });
            Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, new InputArgument[] { text });
            Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_HELP, new InputArgument[] { 0, 0, 1, -1 });
        }

        //method request animation
        public static string LoadDict(string dict) {
            // The request is repeated and the script yields one tick per pass, so this call does
            // not return while the dictionary is not reported loaded. The same name is returned so
            // the call can sit inside an animation call.
            while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, new InputArgument[] { dict })) {
                Function.Call(Hash.REQUEST_ANIM_DICT, new InputArgument[] { dict });
                Script.Yield();
            }
            return dict;
        }

        //method draw sprite
        private void drawSprite(string textureDict, string textureName, float screenX, float screenY, float width, float height) {
            // The texture dictionary is requested on every call. Nothing is drawn until it reports
            // loaded, so the first frames after a new dictionary show no sprite.
            Function.Call(Hash.REQUEST_STREAMED_TEXTURE_DICT, new InputArgument[] { textureDict, false });
            if (Function.Call<bool>(Hash.HAS_STREAMED_TEXTURE_DICT_LOADED, new InputArgument[] { textureDict })) {
                // Rotation 0 and a fixed white tint at alpha 200 are used here; the overload below
                // takes the colour from its caller.
                Function.Call(Hash.DRAW_SPRITE, new InputArgument[] { textureDict, textureName, screenX, screenY, width, height, 0, 255, 255, 255, 200, 0 });
            }
        }

        //method draw text
        private void drawText(string text, float x, float y, float scale, int r, int g, int b) {
            // All text settings are issued between the begin and end calls so they apply to this
            // one draw; alpha is always 255.
            Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_TEXT, new InputArgument[] { "STRING" });
            Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, new InputArgument[] { text });
            Function.Call(Hash.SET_TEXT_COLOUR, new InputArgument[] { r, g, b, 255 });
            // The scale argument is used as the right edge of the wrap range from 0, not as a font
            // size.
            Function.Call(Hash.SET_TEXT_WRAP, new InputArgument[] { 0f, scale });
            Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_TEXT, new InputArgument[] { x, y, 0.1 });
        }

        //method draw number
        private void drawNumber(int money, float x, float y, float scale, int r, int g, int b) {
            // The amount is added twice, once as a plain integer and once as a formatted integer
            // with flag 1; the label decides which of them shows on screen.
            Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_TEXT, new InputArgument[] { "ESDOLLA" });
            Function.Call(Hash.ADD_TEXT_COMPONENT_INTEGER, new InputArgument[] { money });
            Function.Call(Hash.ADD_TEXT_COMPONENT_FORMATTED_INTEGER, new InputArgument[] { money, 1 });
            Function.Call(Hash.SET_TEXT_COLOUR, new InputArgument[] { r, g, b, 255 });
            Function.Call(Hash.SET_TEXT_WRAP, new InputArgument[] { 0f, scale });
            Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_TEXT, new InputArgument[] { x, y, 0.1 });
        }

        //method draw time
        private void drawTime(int milliseconds, float x, float y, float scale, int r, int g, int b) {
            Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_TEXT, new InputArgument[] { "STRING" });
            // The milliseconds value and flag 70 go in as one time component, so the label's
            // layout comes from the game.
            Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_TIME, new InputArgument[] { milliseconds, 70 });
            Function.Call(Hash.SET_TEXT_COLOUR, new InputArgument[] { r, g, b, 255 });
            Function.Call(Hash.SET_TEXT_WRAP, new InputArgument[] { 0f, scale });
            Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_TEXT, new InputArgument[] { x, y, 0.1 });
        }

        //method draw sprite in a colour
        private void drawSprite(string textureDict, string textureName, float screenX, float screenY, float width, float height, int red, int green, int blue, int alpha) {
            // Works like the white overload above but passes the caller's red, green, blue and
            // alpha to the draw call.
            Function.Call(Hash.REQUEST_STREAMED_TEXTURE_DICT, new InputArgument[] { textureDict, false });
            if (Function.Call<bool>(Hash.HAS_STREAMED_TEXTURE_DICT_LOADED, new InputArgument[] { textureDict })) {
                Function.Call(Hash.DRAW_SPRITE, new InputArgument[] { textureDict, textureName, screenX, screenY, width, height, 0, red, green, blue, alpha, 0 });
            }
        }

        //add duffel bag
        private void AddDuffel() {
            // These checks are separate ifs, but a character has one model, so at most one branch
            // runs and any other model is left unchanged. The three story models set slot 9 to
            // drawable 1, texture 0, palette 2.
            if (Game.Player.Character.Model == (int)PedHash.Franklin) {
                var Franklin = Game.Player.Character;
                Function.Call(Hash.SET_PED_COMPONENT_VARIATION, new InputArgument[] { Franklin, 9, 1, 0, 2 });
            }

            if (Game.Player.Character.Model == (int)PedHash.Michael) {
                var Michael = Game.Player.Character;
                Function.Call(Hash.SET_PED_COMPONENT_VARIATION, new InputArgument[] { Michael, 9, 1, 0, 2 });
            }

            if (Game.Player.Character.Model == (int)PedHash.Trevor) {
                var Trevor = Game.Player.Character;
                Function.Call(Hash.SET_PED_COMPONENT_VARIATION, new InputArgument[] { Trevor, 9, 1, 0, 2 });
            }

            // The two freemode models use slot 5 with drawable 45 instead of slot 9.
            if (Game.Player.Character.Model == (int)PedHash.FreemodeMale01) {
                var FreemodeMale01 = Game.Player.Character;
                Function.Call(Hash.SET_PED_COMPONENT_VARIATION, new InputArgument[] { FreemodeMale01, 5, 45, 0, 2 });
            }

            if (Game.Player.Character.Model == (int)PedHash.FreemodeFemale01) {
                var FreemodeFemale01 = Game.Player.Character;
                Function.Call(Hash.SET_PED_COMPONENT_VARIATION, new InputArgument[] { FreemodeFemale01, 5, 45, 0, 2 });
            }
        }

        //request model
        public Model RequestModel(string Name) {
            Model model = new Model(Name);
            // Request is called with a 10000 timeout. Then, only for a model that exists in the
            // game files and is valid, the script waits in 50 ms steps until it is loaded.
            model.Request(10000);
            if (model.IsInCdImage && model.IsValid) {
                while (!model.IsLoaded)
                    Script.Wait(50);

                return model;
            }
            // A model that is not valid or not in the game files comes back unloaded, so the
            // caller should check IsLoaded before using it.
            return model;
        }

        //method progress bar
        private float progresswidth(float percent) {
            // The bar's width grows from 0 to 0.08 as percent goes from 0 to 1.
            return 0.08f * percent;
        }
        private float progressxcoord(float percent) {
            // The centre moves by half the width, which keeps the left edge fixed at 0.9; at
            // percent 0.5 the width is 0.04 and the centre 0.92, so the left edge is 0.92 - 0.02 =
            // 0.9.
            return 0.9f + 0.04f * percent;
        }

        //request ped model
        public Model RequestModel(PedHash Name) {
            // Same wait logic as the string overload, keyed by a PedHash.
            Model model = new Model(Name);
            model.Request(10000);
            if (model.IsInCdImage && model.IsValid) {
                while (!model.IsLoaded)
                    Script.Wait(50);

                return model;
            }
            return model;
        }

        //normalise value
        private double normalise(double value, double start, double end) {
            // Wraps value into the range [start, end) by removing whole widths. With start 0 and
            // end 360, 370 gives 370 - 1×360 = 10 and -30 gives -30 - (-1)×360 = 330. If start
            // equals end, the width is 0 and the result is NaN.
            var width = end - start;
            var offsetValue = value - start;

            return offsetValue - (Math.Floor(offsetValue / width) * width) + start;
        }

        //save outfit
        private void saveOutfit(Ped ped) {
            // Drawable indices for slots 0 to 11 are read into D0–D11 and textures into T0–T11.
            // Only one outfit is held, so a second call overwrites the first.
            D0 = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, new InputArgument[] { ped, 0 });
            D1 = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, new InputArgument[] { ped, 1 });
            D2 = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, new InputArgument[] { ped, 2 });
            D3 = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, new InputArgument[] { ped, 3 });
            D4 = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, new InputArgument[] { ped, 4 });
            D5 = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, new InputArgument[] { ped, 5 });
            D6 = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, new InputArgument[] { ped, 6 });
            D7 = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, new InputArgument[] { ped, 7 });
            D8 = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, new InputArgument[] { ped, 8 });
            D9 = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, new InputArgument[] { ped, 9 });
            D10 = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, new InputArgument[] { ped, 10 });
            D11 = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, new InputArgument[] { ped, 11 });

            T0 = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, new InputArgument[] { ped, 0 });
            T1 = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, new InputArgument[] { ped, 1 });
            T2 = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, new InputArgument[] { ped, 2 });
            T3 = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, new InputArgument[] { ped, 3 });
            T4 = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, new InputArgument[] { ped, 4 });
            T5 = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, new InputArgument[] { ped, 5 });
            T6 = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, new InputArgument[] { ped, 6 });
            T7 = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, new InputArgument[] { ped, 7 });
            T8 = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, new InputArgument[] { ped, 8 });
            T9 = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, new InputArgument[] { ped, 9 });
            T10 = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, new InputArgument[] { ped, 10 });
            T11 = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, new InputArgument[] { ped, 11 });
        }

        //set outfit
        private void setOutfit(Ped ped) {
            // Writes each saved drawable and texture back to the same slot with palette 1. Before
            // saveOutfit has run, the fields hold whatever they were given elsewhere.
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, new InputArgument[] { ped, 0, D0, T0, 1 });
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, new InputArgument[] { ped, 1, D1, T1, 1 });
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, new InputArgument[] { ped, 2, D2, T2, 1 });
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, new InputArgument[] { ped, 3, D3, T3, 1 });
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, new InputArgument[] { ped, 4, D4, T4, 1 });
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, new InputArgument[] { ped, 5, D5, T5, 1 });
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, new InputArgument[] { ped, 6, D6, T6, 1 });
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, new InputArgument[] { ped, 7, D7, T7, 1 });
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, new InputArgument[] { ped, 8, D8, T8, 1 });
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, new InputArgument[] { ped, 9, D9, T9, 1 });
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, new InputArgument[] { ped, 10, D10, T10, 1 });
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, new InputArgument[] { ped, 11, D11, T11, 1 });
        }

        //request audio
        private void RequestAmbientAudioBank(string audiofile) {
            // The bank name is passed with false and -1. The release call takes no name, so it is
            // not tied to the bank requested here.
            Function.Call(Hash.REQUEST_AMBIENT_AUDIO_BANK, new InputArgument[]{ audiofile, false, -1});
        }

        private void ReleaseAmbientAudioBank() {
            Function.Call(Hash.RELEASE_AMBIENT_AUDIO_BANK);
        }

        //delete duffel
        private void DelDuffel() {
            // Undoes AddDuffel by setting the same slot per model, slot 9 for the story models and
            // slot 5 for freemode, back to drawable 0, texture 0.
            if (Game.Player.Character.Model == (int)PedHash.Franklin) {
                var Franklin = Game.Player.Character;
                Function.Call(Hash.SET_PED_COMPONENT_VARIATION, new InputArgument[] { Franklin, 9, 0, 0, 2 });
            }

            if (Game.Player.Character.Model == (int)PedHash.Michael) {
                var Michael = Game.Player.Character;
                Function.Call(Hash.SET_PED_COMPONENT_VARIATION, new InputArgument[] { Michael, 9, 0, 0, 2 });
            }

            if (Game.Player.Character.Model == (int)PedHash.Trevor) {
                var Trevor = Game.Player.Character;
                Function.Call(Hash.SET_PED_COMPONENT_VARIATION, new InputArgument[] { Trevor, 9, 0, 0, 2 });
            }

            if (Game.Player.Character.Model == (int)PedHash.FreemodeMale01) {
                var FreemodeMale01 = Game.Player.Character;
                Function.Call(Hash.SET_PED_COMPONENT_VARIATION, new InputArgument[] { FreemodeMale01, 5, 0, 0, 2 });
            }

            if (Game.Player.Character.Model == (int)PedHash.FreemodeFemale01) {
                var FreemodeFemale01 = Game.Player.Character;
                Function.Call(Hash.SET_PED_COMPONENT_VARIATION, new InputArgument[] { FreemodeFemale01, 5, 0, 0, 2 });
            }
        }

    }
}
