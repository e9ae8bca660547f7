# Builds the token library's stand-in, both parts and their examples; `make test` also runs the tests.
LIB = stubs/unblockuserpin/libunblockuserpin.so

build: $(LIB)
	dotnet build InActions
	dotnet build InActions/example
	dotnet build SPComComponent/example

$(LIB): stubs/unblockuserpin/unblockuserpin.c
	gcc -Wall -shared -fPIC -fexec-charset=CP1251 -o $@ $<

test: build
	LD_LIBRARY_PATH=$(CURDIR)/stubs/unblockuserpin xvfb-run -a dotnet test tests

.PHONY: build test
