/*
 * Parses a transform given as strings in a dictionary into up to three optional vectors.
 * SetupTransform reads the "position", "rotation" and "scale" entries, each a space-separated
 * triple of numbers, and fills the matching field. An entry that is missing, or that does not
 * split into exactly three tokens, leaves its field null, so callers must check HasValue before
 * use.
 */
using System;

using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

namespace Elbevan
{
    public class JSONTransform
    {
        /// <summary>
        /// Each component stays null when its key is absent or malformed, which lets callers tell
        /// "not given" apart from a zero vector.
        /// </summary>
        public Nullable<Vector3> position;
        public Nullable<Vector3> rotation;
        public Nullable<Vector3> scale;

        public JSONTransform ()
        {
            this.position = null;
            this.rotation = null;
            this.scale = null;
        }

        public JSONTransform (Nullable<Vector3> position, Nullable<Vector3> rotation, Nullable<Vector3> scale)
        {
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;
        }

        public static JSONTransform SetupTransform (Dictionary<string, object> dict)
        {

            JSONTransform jsonTransform = new JSONTransform ();
            // Splitting on one space means doubled spaces produce empty tokens: "1  2 3" splits
            // into four tokens, so the field stays null.
            char[] delimiterChars = { ' ' };
            if (dict.ContainsKey ("position")) {
                // The cast throws InvalidCastException if the stored value is not a string.
                string positionString = (string)dict ["position"];

                string[] tokens = positionString.Split (delimiterChars);

                if (tokens.Length == 3) {
                    // InvariantCulture makes '.' the decimal separator on every locale, so "1.5 0
                    // -2" becomes (1.5, 0, -2); a non-numeric token throws FormatException.
                    jsonTransform.position = new Vector3 (
                        Convert.ToSingle (tokens [0], CultureInfo.InvariantCulture),
                        Convert.ToSingle (tokens [1], CultureInfo.InvariantCulture),
                        Convert.ToSingle (tokens [2], CultureInfo.InvariantCulture)
                    );
                }

            }
            if (dict.ContainsKey ("rotation")) {
                string rotationString = (string)dict ["rotation"];

                string[] tokens = rotationString.Split (delimiterChars);

                if (tokens.Length == 3) {
                    jsonTransform.rotation = new Vector3 (
                        Convert.ToSingle (tokens [0], CultureInfo.InvariantCulture),
                        Convert.ToSingle (tokens [1], CultureInfo.InvariantCulture),
                        Convert.ToSingle (tokens [2], CultureInfo.InvariantCulture)
                    );
                }
            }
            if (dict.ContainsKey ("scale")) {
                string scaleString = (string)dict ["scale"];

                string[] tokens = scaleString.Split (delimiterChars);

                if (tokens.Length == 3) {
                    jsonTransform.scale = new Vector3 (
                        Convert.ToSingle (tokens [0], CultureInfo.InvariantCulture),
                        Convert.ToSingle (tokens [1], CultureInfo.InvariantCulture),
                        Convert.ToSingle (tokens [2], CultureInfo.InvariantCulture)
                    );
                }
            }

            return jsonTransform;
        }

    }

}
