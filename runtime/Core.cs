namespace Dorteria.ModTools.Core { }
