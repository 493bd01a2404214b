#!/bin/sh
# Stands in for the launched app: says that it started.
echo "DalmeVan app 1.0.1 started"
