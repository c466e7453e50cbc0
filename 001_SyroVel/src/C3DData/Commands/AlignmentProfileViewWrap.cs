/*
 * Holds a Civil 3D ProfileView reference that the caller supplies when it constructs the wrapper.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;


namespace SyroVel.C3DData.Commands;
public class AlignmentProfileViewWrap
{
    private ProfileView profileViewRef;
    public AlignmentProfileViewWrap(ProfileView profileView)
    {
        profileViewRef = profileView;

    }
}
