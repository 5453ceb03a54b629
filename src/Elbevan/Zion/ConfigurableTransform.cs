/*
 * Overrides this object's local position, rotation and scale from configuration data, and can put
 * back the values it had before the first override. Each setup method saves a component's current
 * value into its nullable field only while that field is still null, so the saved value stays the
 * pre-override one across many setups. ResetTransform writes the saved values back and nulls the
 * fields. JSONSetup reads nested x/y/z dictionaries and builds on earlier overrides, while both
 * JSONSetupV2 overloads reset first, so a component missing from the new data returns to its saved
 * value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Elbevan.Zion
{
    public class ConfigurableTransform : MonoBehaviour, ConfigurableObject
    {
        // JSON Setup
        private Vector3? originalPos = null;
        /// <summary>
        /// These fields and originalPos hold each component's value from before its first override;
        /// null means that component has not been overridden since the last ResetTransform.
        /// </summary>
        private Vector3? originalRot = null;
        private Vector3? originalScale = null;

        /// <summary>
        /// Each key present must map to a dictionary with "x", "y" and "z" entries: a missing entry
        /// throws KeyNotFoundException, and a value of another type throws InvalidCastException at
        /// the cast. Components absent from dict keep their current values, including earlier
        /// overrides, because nothing is reset here.
        /// </summary>
        public void JSONSetup(Dictionary<string, object> dict)
        {
            if (dict.ContainsKey("position"))
            {
                Dictionary<string, object> pos = (Dictionary<string, object>)dict["position"];
                // Only the first override captures the value, so after two JSONSetup calls
                // originalPos still holds the position from before the first one.
                originalPos = (originalPos == null) ? transform.localPosition : originalPos;
                // With the invariant culture, a string value such as "2.5" reads as 2.5 whatever
                // the device locale, and boxed numbers such as double or long are converted
                // directly; non-numeric text throws FormatException.
                this.transform.localPosition = new Vector3(Convert.ToSingle(pos["x"], CultureInfo.InvariantCulture), Convert.ToSingle(pos["y"], CultureInfo.InvariantCulture), Convert.ToSingle(pos["z"], CultureInfo.InvariantCulture));
            }

            if (dict.ContainsKey("rotation"))
            {
                Dictionary<string, object> rot = (Dictionary<string, object>)dict["rotation"];
                originalRot = (originalRot == null) ? transform.localEulerAngles : originalRot;
                this.transform.localRotation = Quaternion.identity;
                // Unity applies these Euler angles in degrees, about z, then x, then y.
                this.transform.localEulerAngles = new Vector3(Convert.ToSingle(rot["x"], CultureInfo.InvariantCulture), Convert.ToSingle(rot["y"], CultureInfo.InvariantCulture), Convert.ToSingle(rot["z"], CultureInfo.InvariantCulture));
            }

            if (dict.ContainsKey("scale"))
            {
                Dictionary<string, object> scale = (Dictionary<string, object>)dict["scale"];
                originalScale = (originalScale == null) ? transform.localScale : originalScale;
                this.transform.localScale = new Vector3(Convert.ToSingle(scale["x"], CultureInfo.InvariantCulture), Convert.ToSingle(scale["y"], CultureInfo.InvariantCulture), Convert.ToSingle(scale["z"], CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Reads space-separated triples such as "0 1.5 -2". Split keeps empty entries, so "0  1.5
        /// -2" with two spaces gives four parts, and that component is skipped without error,
        /// staying at the value ResetTransform restored. Non-numeric parts throw FormatException.
        /// </summary>
        public void JSONSetupV2(Dictionary<string, object> dict)
        {
            // reset object each time we setup
            ResetTransform();

            char[] delimiters = { ' ' };
            if (dict.ContainsKey("position"))
            {
                string posString = (string)dict["position"];
                string[] pos = posString.Split(delimiters);
                if (pos.Length == 3)
                {
                    // set the transform
                    originalPos = (originalPos == null) ? transform.localPosition : originalPos;
                    this.transform.localPosition = new Vector3(Convert.ToSingle(pos[0], CultureInfo.InvariantCulture), Convert.ToSingle(pos[1], CultureInfo.InvariantCulture), Convert.ToSingle(pos[2], CultureInfo.InvariantCulture));
                }
            }

            if (dict.ContainsKey("rotation"))
            {
                string rotString = (string)dict["rotation"];
                string[] rot = rotString.Split(delimiters);
                if (rot.Length == 3)
                {
                    // set the transform
                    originalRot = (originalRot == null) ? transform.localEulerAngles : originalRot;
                    this.transform.localRotation = Quaternion.identity;
                    this.transform.localEulerAngles = new Vector3(Convert.ToSingle(rot[0], CultureInfo.InvariantCulture), Convert.ToSingle(rot[1], CultureInfo.InvariantCulture), Convert.ToSingle(rot[2], CultureInfo.InvariantCulture));
                }
            }

            if (dict.ContainsKey("scale"))
            {
                string scaleString = (string)dict["scale"];
                string[] scale = scaleString.Split(delimiters);
                if (scale.Length == 3)
                {
                    // set the transform
                    originalScale = (originalScale == null) ? transform.localScale : originalScale;
                    this.transform.localScale = new Vector3(Convert.ToSingle(scale[0], CultureInfo.InvariantCulture), Convert.ToSingle(scale[1], CultureInfo.InvariantCulture), Convert.ToSingle(scale[2], CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Works like the string overload but takes parsed nullable vectors, and a null member
        /// leaves that component at its reset value. Because ResetTransform has just restored the
        /// transform and nulled the saved fields, the values captured here are the pre-override
        /// ones.
        /// </summary>
        public void JSONSetupV2(JSONTransform xform)
        {
            // reset object each time we setup
            ResetTransform();

            if (xform.position != null)
            {
                originalPos = (originalPos == null) ? transform.localPosition : originalPos;
                this.transform.localPosition = xform.position.Value;
            }

            if (xform.rotation != null)
            {
                originalRot = (originalRot == null) ? transform.localEulerAngles : originalRot;
                this.transform.localRotation = Quaternion.identity;
                this.transform.localEulerAngles = xform.rotation.Value;
            }

            if (xform.scale != null)
            {
                originalScale = (originalScale == null) ? transform.localScale : originalScale;
                this.transform.localScale = xform.scale.Value;
            }
        }

        /// <summary>
        /// Restores only the components that were overridden, then forgets the saved values so the
        /// next setup captures fresh ones. A second call in a row finds every field null and
        /// changes nothing. Rotation is written back as Euler angles, the form in which it was
        /// saved.
        /// </summary>
        public void ResetTransform()
        {
            if (originalPos != null)
            {
                this.transform.localPosition = (Vector3)originalPos;
            }
            if (originalRot != null)
            {
                this.transform.localEulerAngles = (Vector3)originalRot;
            }
            if (originalScale != null)
            {
                this.transform.localScale = (Vector3)originalScale;
            }
            originalPos = null;
            originalRot = null;
            originalScale = null;
        }
    }
}
