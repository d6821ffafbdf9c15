/*
 * Abstract CameraBase subtype that adds no members of its own.
 */
namespace WarpMapMaker2
{
    public abstract class ManipulatorBase : CameraBase
    {
    }
}
