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

run: all
	cd bin && mono ImadokoNavi.exe

.PHONY: all test run
