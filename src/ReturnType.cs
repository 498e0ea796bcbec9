/// <summary>
/// Three return kinds; Dialog is zero, so it is the default.
/// </summary>
public enum ReturnType {
    Dialog = 0,
    CameraStart,
    CameraFinish
}
