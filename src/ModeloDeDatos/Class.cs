/*
 * Selector enums: which policy states to list, and a policy search filter.
 */
namespace ModeloDeDatos.Class
{
    public enum BuscarEstadosDePoliza { LiquidadasParaFacturar }
}

namespace ModeloDeDatos
{
    public enum PolizaEstados { Todas, Emitidas, Temporales }
}
