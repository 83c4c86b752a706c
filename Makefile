# いまどこナビのビルド: make でプログラムと一式を bin/ に、make test でテスト、make run で起動します。
NUGET_PACKAGES ?= $(HOME)/.nuget/packages
XUNIT = $(NUGET_PACKAGES)/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe

NATIVE = bin/libESCamera.so bin/libcoredll.so bin/libcellcore.so bin/libmodemlines.so

all: $(NATIVE)
	dotnet build tests/ImadokoNavi.Tests.csproj

bin/lib%.so: stubs/%.c
	mkdir -p bin
	gcc -shared -fPIC -O2 -Wall -o $@ $<

test: all
	cd tests/bin && xvfb-run -a env LD_PRELOAD=$(CURDIR)/bin/libmodemlines.so mono $(XUNIT) ImadokoNavi.Tests.dll -noshadow -parallel none

# 起動時に与える位置 (W-SIM スタンドイン)、カメラの絵、送信先サーバーのスタンドインのポート
POSTAL_CODE ?= 100-0001
LATITUDE ?= N35:41:23
LONGITUDE ?= E139:45:12
PICTURE ?= $(CURDIR)/stubs/camera.jpg
SERVER_PORT ?= 8080

run: all
	cd bin && { mono UploadServer.exe 127.0.0.1 $(SERVER_PORT) uploads & server=$$!; \
		bash ../stubs/wsim.sh COM1 $(POSTAL_CODE) $(LATITUDE) $(LONGITUDE) & wsim=$$!; \
		IMADOKO_CAMERA_PICTURE=$(PICTURE) LD_PRELOAD=$(CURDIR)/bin/libmodemlines.so mono ImadokoNavi.exe; \
		kill $$server $$wsim; }

.PHONY: all test run
