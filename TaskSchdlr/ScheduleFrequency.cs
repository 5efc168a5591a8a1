namespace TaskSchdlr
{
    /*Frequência dos agendamentos; WMIController aceita de None até EveryMinute. None: tarefa desabilitada*/
    public enum ScheduleFrequency
    {
        None,
        Daily,
        Weekly,
        Monthly,
        EveryMinute
    }
}
