// The same movement for the Oculus rig.
public class OculusVRNavigation : VRNavigation
{
}
