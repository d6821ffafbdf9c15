/*
 * Stand-in for HTCPJCMD.dll, the projector maker's command builder, which can't be had.
 * HTCPJCMD_GetCommand fills the 13-byte request that PJCommand and PJFtp send. The layout is this
 * stand-in's own, shared with the projector stand-in (stubs/ProjectorStandIn):
 *   [0] 0x02   [1] 'G' (Get) or 'S' (Set)   [2..3] command code, big-endian
 *   [4..5] value, big-endian (0 for a Get)   [6..11] 0   [12] sum of bytes 0..11, low 8 bits
 */
int HTCPJCMD_GetCommand(int act, int cmdType, int settingCode, unsigned char *buffer, int len)
{
    if (buffer == 0 || len < 13) return 0;
    for (int i = 0; i < 13; i++) buffer[i] = 0;
    buffer[0] = 0x02;
    buffer[1] = act == 0 ? 'G' : 'S';
    buffer[2] = (unsigned char)(cmdType >> 8);
    buffer[3] = (unsigned char)cmdType;
    buffer[4] = (unsigned char)(settingCode >> 8);
    buffer[5] = (unsigned char)settingCode;
    for (int i = 0; i < 12; i++) buffer[12] += buffer[i];
    return 1;
}
