/*
 * Windows CE の coredll.dll の代わり (スタンドイン) です。ConnectionManager が呼ぶ関数だけを持ちます。
 * ここではネットワークはすでにつながっているので、ダイヤルアップ接続はありません。
 */
int CloseHandle( void *hObject )
{
	return 1;
}

unsigned int RasEnumConnections( void *rasconn, int *cb, int *connections )
{
	*connections = 0;
	return 0;
}

unsigned int RasHangUp( void *rasConn )
{
	return 0;
}
