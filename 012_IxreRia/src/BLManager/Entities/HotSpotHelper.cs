/*
 * Maps a hotspot layer type to the hotspot types that a layer of that kind must offer. The single
 * method switches over the layer type and returns a fixed set per case: one slot for a regular
 * layer, four or eight directional types for joystick layers, and none for mouse-movement layers.
 * The shared empty array is the only static state, and every other case builds a new array on each
 * call.
 */
using System;

namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// Provides helper methods to work with hotspots.
    /// </summary>
    public static class HotspotHelper
    {
        /// <summary>
        /// Reused for both mouse-movement cases; because it has zero length, sharing it cannot leak
        /// changes between callers.
        /// </summary>
        private static readonly HotspotTypeEnum[] emptyHotspotTypesArray = new HotspotTypeEnum[0];

        /// <summary>
        /// Gets an array with hotspot types that must be available for the provided hotspot layer type.
        /// </summary>
        /// <param name="hotspotLayerType">A value of the <see cref="HotspotLayerType"/> enumerator.</param>
        /// <returns>An array of hotspot types.</returns>
        public static HotspotTypeEnum[] GetHotspotTypesByHotspotLayerType(HotspotLayerType hotspotLayerType)
        {
            switch (hotspotLayerType)
            {
                case HotspotLayerType.Regular:
                    // Yields one element holding the enum's default value, since a new array is
                    // zero-filled, so a regular layer gets exactly one hotspot type.
                    return new HotspotTypeEnum[1];
                case HotspotLayerType.LeftJoystick4Direction:
                    return new[]
                               {
                                   HotspotTypeEnum.LeftJoystickUp, HotspotTypeEnum.LeftJoystickLeft,
                                   HotspotTypeEnum.LeftJoystickDown, HotspotTypeEnum.LeftJoystickRight
                               };
                // Lists the same four entries as the 4-direction case first, in the same order,
                // then adds the four diagonals.
                case HotspotLayerType.LeftJoystick8Direction:
                    return new[]
                               {
                                   HotspotTypeEnum.LeftJoystickUp, HotspotTypeEnum.LeftJoystickLeft,
                                   HotspotTypeEnum.LeftJoystickDown, HotspotTypeEnum.LeftJoystickRight,
                                   HotspotTypeEnum.LeftJoystickUpperLeft, HotspotTypeEnum.LeftJoystickUpperRight,
                                   HotspotTypeEnum.LeftJoystickLowerLeft, HotspotTypeEnum.LeftJoystickLowerRight
                               };
                // Mouse-movement layers get no directional hotspot types, so callers receive a
                // zero-length array rather than null.
                case HotspotLayerType.LeftJoystickMouseMovement:
                    return emptyHotspotTypesArray;
                case HotspotLayerType.RightJoystick4Direction:
                    return new[]
                               {
                                   HotspotTypeEnum.RightJoystickUp, HotspotTypeEnum.RightJoystickLeft,
                                   HotspotTypeEnum.RightJoystickDown, HotspotTypeEnum.RightJoystickRight
                               };
                case HotspotLayerType.RightJoystick8Direction:
                    return new[]
                               {
                                   HotspotTypeEnum.RightJoystickUp, HotspotTypeEnum.RightJoystickLeft,
                                   HotspotTypeEnum.RightJoystickDown, HotspotTypeEnum.RightJoystickRight,
                                   HotspotTypeEnum.RightJoystickUpperLeft, HotspotTypeEnum.RightJoystickUpperRight,
                                   HotspotTypeEnum.RightJoystickLowerLeft, HotspotTypeEnum.RightJoystickLowerRight
                               };
                case HotspotLayerType.RightJoystickMouseMovement:
                    return emptyHotspotTypesArray;
                // Any layer type not listed, including a value cast from an out-of-range number,
                // ends here and throws with that value in the message.
                default:
                    throw new Exception(
                        "Invalid or unknown hotspot layer type provided."
                        + Environment.NewLine
                        + "Hotspot layer type: "
                        + hotspotLayerType);
            }
        }
    }
}
