/* Stand-in for SetServiceStatus in advapi32.dll, the Windows service control manager's call.
 * There is no service control manager here: every status is taken and nothing else is done. */
int SetServiceStatus(void *handle, void *status)
{
    (void)handle;
    (void)status;
    return 1;
}
