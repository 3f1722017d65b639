/*
 * Program.cs imports the namespace CMLicense; the licence code itself is in VMLicense.
 */
namespace CMLicense
{
}
