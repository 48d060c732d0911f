# make test: builds the stand-ins, the program and the tests, then runs the tests under Mono.
SAIDA = src/bin/Debug/net48
TESTES = tests/bin/Debug/net48
PACOTES = $(shell dotnet nuget locals global-packages --list | sed 's/^[^/]*//')
export MONO_IOMAP = all

build:
	gcc -o stubs/sap/saplogon stubs/sap/saplogon.c
	dotnet build tests/Testes.csproj
	gcc -shared -fPIC -o $(SAIDA)/libwin32.so stubs/win32.c
	cp $(SAIDA)/libwin32.so $(SAIDA)/TemasAbap.exe.config $(TESTES)/

test: build
	mono $(PACOTES)xunit.runner.console/2.9.3/tools/net472/xunit.console.exe $(TESTES)/Testes.dll -nologo -noshadow > $(TESTES)/resultado.txt; r=$$?; cat $(TESTES)/resultado.txt; \
	awk -F'[:,] *' '/Total:/ { print $$2 - $$4 - $$6 - $$8 " passed, " $$4 + $$6 " failed" }' $(TESTES)/resultado.txt; exit $$r
