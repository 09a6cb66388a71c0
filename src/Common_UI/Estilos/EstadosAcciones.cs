/*
 * Form modes; FrmAnexoCambioBenef disables editing under Consultar.
 */
namespace Common_UI.Estilos
{
    public enum EstadosAcciones { Nuevo, Modificar, Consultar }
}
