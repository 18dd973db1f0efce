/*
 * Enumerates the flanks of the field: centre, left and right.
 */
namespace FenlaNia.Engine.Contracts;

public enum FieldFlank
{
    Centro,
    Esquerda,
    Direita
}
