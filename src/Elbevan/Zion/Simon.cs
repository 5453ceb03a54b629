/*
 * Declares two delegate types with identical signatures, each carrying a new and maximal value
 * plus the slider and handler; because they are distinct types, one cannot be assigned to the
 * other directly.
 */
using System.IO.Compression;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using LitJson;
using System.Security.Cryptography;
using SubtitlesParser.Classes;
using SubtitlesParser.Classes.Parsers;

namespace Elbevan.Zion
{
    public delegate void OnEnterHandler(float newValue, float maximalValue, ZionButtonSlider slider, ZionButtonSliderHandler handler);
    public delegate void OnExitHandler(float newValue, float maximalValue, ZionButtonSlider slider, ZionButtonSliderHandler handler);
}
