#!/usr/bin/env python3
"""Builds the bundled catalog src/Resources/catalog.bytes from catalog/catalog.json, in the form
ConfigurationFileLoader reads (GZippedConfigurationFileReader over JSONConfigurationFileReader,
checked by DigestConfigurationFileValidator): gzip(JSON bytes + SHA-256 of the JSON bytes).
The same form serves a config server's catalog_{version}.json.gz.
Usage: python3 catalog/make_catalog.py [source.json] [output]   (run from the repo root)"""
import gzip, hashlib, json, sys

source = sys.argv[1] if len(sys.argv) > 1 else "catalog/catalog.json"
output = sys.argv[2] if len(sys.argv) > 2 else "src/Resources/catalog.bytes"
content = open(source, "rb").read()
json.loads(content)  # refuse to ship text that does not parse
with open(output, "wb") as f:
    f.write(gzip.compress(content + hashlib.sha256(content).digest(), mtime=0))
print(f"{output}: {len(content)} bytes of JSON")
