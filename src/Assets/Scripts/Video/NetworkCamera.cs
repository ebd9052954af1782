// One camera of a CameraHost: gives the feed that streams its frames.
public interface NetworkCamera
{
    CameraFeed GetFeed();
}
