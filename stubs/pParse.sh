#!/bin/sh
# Stand-in for the pParse engine, the outside program that MultiProcess runs once per worker:
# `pParse.sh <pParse_subprocN.cfg>`. It reads the datapathK lines and the last non-empty logfilepath
# of the cfg that pParsePrepare wrote, prints a progress line per data file and writes its log to
# that logfilepath, listing the data files it was given.
cfg=$1
log=$(sed -n 's/^logfilepath=\(..*\)$/\1/p' "$cfg" | tr -d '\r' | tail -n 1)
total=$(grep -c '^datapath[0-9]*=' "$cfg")
mkdir -p "$(dirname "$log")"
echo "pParse log: $total data files" > "$log"
i=0
sed -n 's/^datapath[0-9]*=//p' "$cfg" | tr -d '\r' | while read -r file; do
    i=$((i + 1))
    echo "[I.D.] <$(basename "$file")> $i/$total $((100 * i / total))%"
    sleep 0.2
    echo "$file" >> "$log"
done
echo "pParse finished $total data files"
