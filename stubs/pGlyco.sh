#!/bin/sh
# Stand-in for the pGlyco search engine, the outside program that MultiProcess runs once per worker:
# `pGlyco.sh <processN/pGlyco.cfg>`. It reads the spectrum files and output_dir of the cfg that
# pGlycoPrepare wrote, prints a progress line per file and writes the three result tables into
# output_dir: a header line and one row per spectrum file it was given.
cfg=$1
out=$(sed -n 's/^output_dir=//p' "$cfg" | tr -d '\r')
total=$(sed -n 's/^spectrum_total=//p' "$cfg" | tr -d '\r')
tables="pGlycoDB-GP-FDR.txt pGlycoDB-GP-FDR-Pro.txt pGlycoDB-GP-FDR-Pro-Quant.txt"
for table in $tables; do
    printf 'RawName\tSpectrumFile\tTable\n' > "$out/$table"
done
i=0
awk -F= '/^spectrum_total=/ { n = $2; next } n > 0 { print substr($0, index($0, "=") + 1); n-- }' "$cfg" | tr -d '\r' | while read -r file; do
    i=$((i + 1))
    echo "[I.D.] <$(basename "$file")> $i/$total $((100 * i / total))%"
    sleep 0.2
    for table in $tables; do
        printf '%s\t%s\t%s\n' "$(basename "${file%.*}")" "$file" "$table" >> "$out/$table"
    done
done
echo "pGlyco finished $total spectrum files"
