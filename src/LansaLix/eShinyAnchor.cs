/*
 * Options for activating an anchor, by snapping or interpolating, and for switching cameras by
 * cutting or interpolating.
 */
using System;

namespace LansaLix
{
    [Flags]
    public enum AnchorActivateOption
    {
        None,
        SnapToAnchor,
        InterpToAnchor
    }

    public enum CameraActivateOption
    {
        CutToCamera,
        InterpToCamera
    }
}
