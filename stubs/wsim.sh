#!/bin/bash
# W-ZERO3 の W-SIM モジュールの代わり (スタンドイン) です。
# 使い方: wsim.sh COM1のパス 郵便番号 緯度 経度   (例: wsim.sh bin/COM1 100-0001 N35:41:23 E139:45:12)
# socat で pty を作って COM1 としてリンクし、その向こう側で AT@LBC コマンドに W-SIM のように答えます。
# プログラムは stubs/modemlines.c のライブラリを LD_PRELOAD して COM1 を開きます。
if [ "$1" != --respond ]
then
	export WSIM_PORT="$1" WSIM_POSTAL_CODE="$2" WSIM_LATITUDE="$3" WSIM_LONGITUDE="$4"
	exec socat PTY,link="$1",raw,echo=0 EXEC:"bash $0 --respond"
fi

# プログラムがポートを閉じても socat が止まらないよう、pty をこちらでも開いておく
exec 3<>"$WSIM_PORT"
while IFS= read -r command
do
	command=${command%$'\r'}
	printf '%s\r\n\r\n' "$command"
	if [ "$command" = "at@lbc?" ]
	then
		printf '%s\r\n%s\r\n%s\r\n' "$WSIM_POSTAL_CODE" "$WSIM_LATITUDE" "$WSIM_LONGITUDE"
	fi
	printf 'OK\r\n'
done
