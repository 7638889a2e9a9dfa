/// <summary>
/// Image file format for camera output, either JPG or PNG.
/// </summary>
public enum AndroidCameraImageFormat  {
    JPG    = 0,
    PNG    = 1
}
