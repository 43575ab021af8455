namespace IntegracoesDeDados.Logica.Inovar.Models
{
    /// <summary>
    /// Tipo de utilizador do Inovar.
    /// </summary>
    public enum InovarTipoUtilizador
    {
        Aluno = 0,
        Professor = 1,
        Funcionario = 2,
        Visitante = 3,
        Outro = 4
    }

    /// <summary>
    /// F -> Sexo Feminino, M -> Sexo Masculino
    /// </summary>
    public enum InovarSexo
    {
        F = 0,
        M = 1
    }

    /// <summary>
    /// Tipo de célula de horário: aula, atividade ou apoio.
    /// </summary>
    public enum InovarTipoHorario
    {
        Aula = 0,
        Actividades = 1,
        Apoios = 2
    }

    /// <summary>
    /// What an exception leaves out of the sync: a school (its MISI code), a cycle of a school
    /// ("{MISI}_{Ciclo}") or a class (its ExternalID). The settings page names the first two Escola
    /// and Ciclo, the sync Estabelecimento and Nivel.
    /// </summary>
    public enum IntegracaoInovarExcecaoTipo
    {
        Estabelecimento = 1,
        Escola = Estabelecimento,
        Nivel = 2,
        Ciclo = Nivel,
        Turma = 3
    }

    /// <summary>
    /// What a manual or specific sync imports. Horario and Horarios are the same kind.
    /// </summary>
    public enum ImportacaoIntegracaoTipo
    {
        Colaboradores = 0,
        Alunos = 1,
        Horarios = 2,
        Horario = Horarios,
        ImportarDocumentos = 3
    }
}
