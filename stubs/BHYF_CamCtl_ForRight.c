/*
 * Stand-in for BHYF_CamCtl_ForRight.dll, the camera maker's native code library (not to be had).
 */
static int code;

int BHYF_Camctl_SetCode(int value)
{
    code = value;
    return code;
}
