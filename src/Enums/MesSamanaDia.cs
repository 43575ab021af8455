namespace IntegracoesDeDados.Enums
{
    /// <summary>
    /// Period grouping of the EPA meal form: month, week or day.
    /// </summary>
    public enum MesSamanaDia
    {
        Mes,
        Semana,
        Dia
    }
}
