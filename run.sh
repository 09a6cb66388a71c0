#!/usr/bin/env bash
# Uso: bash run.sh test   instala lo que falta, prepara MariaDB y exim4, compila y corre las pruebas.
#      bash run.sh start  la misma preparación, y arranca el programa (y el servicio del SRI).
set -euo pipefail
cd "$(dirname "$0")"

faltan=""
for paquete in mono-complete xvfb xauth mariadb-server exim4-daemon-light openssl cups printer-driver-cups-pdf; do
  dpkg -s "$paquete" >/dev/null 2>&1 || faltan="$faltan $paquete"
done
if [ -n "$faltan" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $faltan >/dev/null
fi

# Correo: exim4 entrega en /var/mail las alertas al usuario local alertas.
id alertas >/dev/null 2>&1 || useradd -m -s /usr/sbin/nologin alertas
pgrep -x exim4 >/dev/null || /etc/init.d/exim4 start >/dev/null
pgrep -x mariadbd >/dev/null || /etc/init.d/mariadb start >/dev/null
# Impresora: la impresora PDF de CUPS como impresora por defecto (la vista previa la necesita).
pgrep -x cupsd >/dev/null || /etc/init.d/cups start >/dev/null
lpstat -p PDF >/dev/null 2>&1 || { lpadmin -p PDF -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null; lpadmin -d PDF; }

# Certificado de firma de los comprobantes electrónicos (autofirmado) y su carpeta, si faltan.
mkdir -p /var/lib/polizas/comprobantes
if [ ! -f /var/lib/polizas/firma.p12 ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=ASEGURADORA MODELO S.A/O=ASEGURADORA MODELO S.A/C=EC" \
    -keyout /var/lib/polizas/firma.key -out /var/lib/polizas/firma.crt 2>/dev/null
  openssl pkcs12 -export -in /var/lib/polizas/firma.crt -inkey /var/lib/polizas/firma.key -out /var/lib/polizas/firma.p12 \
    -passout pass:polizas -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg SHA1
fi

# Base de datos nueva: esquema, datos y procedimientos de src/Database.
mysql -e "DROP DATABASE IF EXISTS dbo; CREATE DATABASE dbo CHARACTER SET utf8mb4;
  CREATE USER IF NOT EXISTS 'polizas'@'localhost' IDENTIFIED BY 'polizas'; GRANT ALL ON dbo.* TO 'polizas'@'localhost';"
for archivo in src/Database/*.sql; do mysql dbo < "$archivo"; done

case "${1:-}" in
  test)
    xvfb-run -a dotnet test tests ;;
  start)
    dotnet build src -nologo -v q && dotnet build stubs/Sri -nologo -v q
    # El sustituto del SRI, en el puerto que da la base (PuertoMS), mientras corre el programa.
    mono stubs/Sri/bin/Debug/net48/Sri.exe "$(mysql -N dbo -e 'SELECT DOCE_CONTENIDO1 FROM SOL_DOCELECTRONICOS_PARAMETROS WHERE DOCE_CODIGO = 1 AND DOCE_SUCURSAL = 1')" &
    trap 'kill $!' EXIT
    if [ -n "${DISPLAY:-}" ]; then mono src/bin/Debug/net48/Polizas.exe; else xvfb-run -a mono src/bin/Debug/net48/Polizas.exe; fi ;;
  *)
    echo "uso: bash run.sh test|start" >&2; exit 2 ;;
esac
