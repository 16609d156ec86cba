/* Stand-in for Windows' mpr.dll (WNetGetConnection) where the program runs under Mono: built as
   libmpr.so by GalbeFen.Common's build, so FileUtil's DllImport resolves. Linux has no drive
   letters, so no local name is connected to a network resource and every call answers so. */
#define ERROR_NOT_CONNECTED 2250

int WNetGetConnection(const void *localName, void *remoteName, int *length)
{
    return ERROR_NOT_CONNECTED;
}
